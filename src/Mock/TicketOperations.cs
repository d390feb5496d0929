/*
 * ITicketOperations whose two async methods delegate to replaceable Func fields that return false
 * by default; the internal flags make a call yield once before running its delegate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lic3Conf.Mock
{
    public class TicketOperations : Interfaces.ITicketOperations
    {
        internal bool doAWait_ReturnLicenseAsync = false;
        public Func<IEnumerable<Flip>, bool> ReturnLicenseAsyncM = (IEnumerable<Flip> flips) => { return false; };
        public async Task<bool> ReturnLicenseAsync(IEnumerable<Flip> flips)
        {
            // With the flag set the method hands back an incomplete task first, so the caller's
            // await really suspends.
            if (doAWait_ReturnLicenseAsync)
                await Task.Yield();
            return ReturnLicenseAsyncM(flips);
        }

        internal bool doAWait_UpdateLicensesWithUI = false;
        public Func<IEnumerable<Flip>, bool> UpdateLicenseAsyncM = (IEnumerable<Flip> flips) => { return false; };
        public async Task<bool> UpdateLicensesAsync(IEnumerable<Flip> flips)
        {
            if (doAWait_UpdateLicensesWithUI)
                await Task.Yield();
            return UpdateLicenseAsyncM(flips);
        }
    }
}
