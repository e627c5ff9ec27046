namespace DorleRa.DB.Electrical
{
    // Properties
    public class RoomLModel
    {
        public int IxRoomL { get; set; }             // Unique room index
        public int IxRoomS { get; set; }             // Room schedule index
        public string Number { get; set; }           // Room number

        /// <summary>
        /// Measurements are nullable so that a missing value is kept distinct from zero.
        /// </summary>
        public double? Area { get; set; }            // Floor area
        public double? CeilingHeight { get; set; }   // Ceiling height

        public RoomLModel()
        {
            IxRoomL = 0;
            IxRoomS = 0;
            Number = string.Empty;
            Area = null;
            CeilingHeight = null;
        }

        /// <summary>
        /// Builds a room that has no record, such as the "No Room Specified" placeholder.
        /// </summary>
        public RoomLModel(int ixRoomL, int ixRoomS, string number) : this()
        {
            IxRoomL = ixRoomL;
            IxRoomS = ixRoomS;
            Number = number;
        }

        public RoomLModel(tblRoomL infoRoomL) : this()
        {
            IxRoomL = infoRoomL.ixRoomL;
            IxRoomS = infoRoomL.ixRoomS;
            Number = infoRoomL.sNumber;
            Area = infoRoomL.dArea;
            CeilingHeight = infoRoomL.dCeilingHeight;
        }
    }
}
