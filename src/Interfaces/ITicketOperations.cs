/*
 * Declares asynchronous license return and update over Flip collections, each task yielding a
 * boolean result.
 */
namespace Lic3Conf.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface ITicketOperations
    {
        Task<bool> ReturnLicenseAsync(IEnumerable<Flip> flips);

        Task<bool> UpdateLicensesAsync(IEnumerable<Flip> flips);
    }
}
