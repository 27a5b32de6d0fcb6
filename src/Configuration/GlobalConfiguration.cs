namespace Configuration
{
    public class GlobalConfiguration
    {
        public static GlobalConfiguration Instance { get; } = new GlobalConfiguration();

        /// <summary>
        /// True while the trial limit is in force.
        /// </summary>
        public bool Limited { get; set; } = true;

        private GlobalConfiguration()
        {
        }
    }
}
