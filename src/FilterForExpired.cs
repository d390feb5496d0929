namespace Lic3Conf
{
    public class FilterForExpired
    {
        /// <summary>
        /// True for a licence whose usage period has ended.
        /// </summary>
        public bool IsFiltered(Lic3Lib.Clio clio) { return clio.UsagePeriodEndExpired; }
    }
}
