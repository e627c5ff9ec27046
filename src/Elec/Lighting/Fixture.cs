namespace DorleRa.Elec.Lighting
{
    /// <summary>
    /// One fixture type with its count, as written into a COMcheck fixtures element.
    /// </summary>
    public class Fixture
    {
        public string TypeOfFixture { get; set; }    // Fixture type mark
        public string Description { get; set; }
        public string LightingType { get; set; }     // LightingType name
        public string FixtureType { get; set; }      // COMcheck fixture type text
        public string LampType { get; set; }
        public string Ballast { get; set; }
        public int NumberOfLamps { get; set; }
        public double LampWattage { get; set; }
        public double FixtureWattage { get; set; }
        public int Quantity { get; set; }
    }
}
