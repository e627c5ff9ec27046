namespace DorleRa.DB.Electrical
{
    // Properties
    public class LtgLModel
    {
        public int IxLtgS { get; set; }              // Fixture schedule index
        public int IxRoomL { get; set; }             // Room index, 0 when in no room
        public int IxLtgGroup { get; set; }          // Lighting group index, 0 when in no group
        public int IExempt { get; set; }             // Override reason code (OvrLtgReasonCode)

        public LtgLModel()
        {
            IxLtgS = 0;
            IxRoomL = 0;
            IxLtgGroup = 0;
            IExempt = 0;
        }

        public LtgLModel(tblLtgL infoLtgL) : this()
        {
            IxLtgS = infoLtgL.ixLtgS;
            IxRoomL = infoLtgL.ixRoomL;
            IxLtgGroup = infoLtgL.ixLtgGroup;
            IExempt = infoLtgL.iExempt;
        }
    }
}
