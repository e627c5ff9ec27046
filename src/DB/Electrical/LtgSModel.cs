namespace DorleRa.DB.Electrical
{
    // Properties
    public class LtgSModel
    {
        public int IxLtgS { get; set; }              // Unique fixture schedule index
        public string LF_KEY { get; set; }           // Fixture type mark
        public string SDescription { get; set; }     // Description
        public string SShortDescription { get; set; } // Short description
        public string FixtureType { get; set; }      // Lighting type name, e.g. LED or LONG_FLUOR
        public bool BExempt { get; set; }            // Type is exempt from energy code

        /// <summary>
        /// Lamps 2 and 3 and the energy wattage are nullable so that a missing value is kept
        /// distinct from zero.
        /// </summary>
        public double NO_LAMP1 { get; set; }         // Number of lamps 1
        public double? NO_LAMP2 { get; set; }        // Number of lamps 2
        public double? NO_LAMP3 { get; set; }        // Number of lamps 3
        public double WATTS_LAMP1 { get; set; }      // Watts of lamp 1
        public double? WATTS_LAMP2 { get; set; }     // Watts of lamp 2
        public double? WATTS_LAMP3 { get; set; }     // Watts of lamp 3
        public string BALLAST1 { get; set; }         // Ballast
        public double? DEnergyWatts { get; set; }    // Energy wattage
        public double DEnergyWattsOrDefault => DEnergyWatts.GetValueOrDefault();
        public double KVA1 { get; set; }             // KVA of circuit 1
        public double KVA2OrDefault { get; set; }    // KVA of circuit 2, 0 when unset
        public double KVA3OrDefault { get; set; }    // KVA of circuit 3, 0 when unset

        public LtgSModel()
        {
            IxLtgS = 0;
            LF_KEY = string.Empty;
            SDescription = string.Empty;
            SShortDescription = string.Empty;
            FixtureType = string.Empty;
            BExempt = false;
            NO_LAMP1 = 0;
            NO_LAMP2 = null;
            NO_LAMP3 = null;
            WATTS_LAMP1 = 0;
            WATTS_LAMP2 = null;
            WATTS_LAMP3 = null;
            BALLAST1 = string.Empty;
            DEnergyWatts = null;
            KVA1 = 0;
            KVA2OrDefault = 0;
            KVA3OrDefault = 0;
        }

        public LtgSModel(tblLtgS infoLtgS) : this()
        {
            IxLtgS = infoLtgS.ixLtgS;
            LF_KEY = infoLtgS.LF_KEY;
            SDescription = infoLtgS.sDescription;
            SShortDescription = infoLtgS.sShortDescription;
            FixtureType = infoLtgS.sFixtureType;
            BExempt = infoLtgS.bExempt;
            NO_LAMP1 = infoLtgS.NO_LAMP1;
            NO_LAMP2 = infoLtgS.NO_LAMP2;
            NO_LAMP3 = infoLtgS.NO_LAMP3;
            WATTS_LAMP1 = infoLtgS.WATTS_LAMP1;
            WATTS_LAMP2 = infoLtgS.WATTS_LAMP2;
            WATTS_LAMP3 = infoLtgS.WATTS_LAMP3;
            BALLAST1 = infoLtgS.BALLAST1;
            DEnergyWatts = infoLtgS.dEnergyWatts;
            KVA1 = infoLtgS.KVA1;
            KVA2OrDefault = infoLtgS.KVA2.GetValueOrDefault();
            KVA3OrDefault = infoLtgS.KVA3.GetValueOrDefault();
        }
    }
}
