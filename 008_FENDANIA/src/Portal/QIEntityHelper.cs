namespace FENDANIA.Portal
{
    public static class QIEntityHelper
    {
        /// <summary>
        /// Properties every QI entity has: its key IC and U and LastUpdate. Each read returns a new
        /// array.
        /// </summary>
        public static string[] QICommonEntityProperties
        {
            get { return new string[] { "IC", "U", "LastUpdate" }; }
        }
    }
}
