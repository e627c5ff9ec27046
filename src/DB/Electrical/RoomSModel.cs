namespace DorleRa.DB.Electrical
{
    // Properties
    public class RoomSModel
    {
        public int IxRoomS { get; set; }             // Unique room schedule index
        public string Name { get; set; }             // Name of the room type

        public RoomSModel()
        {
            IxRoomS = 0;
            Name = string.Empty;
        }

        /// <summary>
        /// Builds an entry that has no record, such as the "No Room Specified" placeholder.
        /// </summary>
        public RoomSModel(int ixRoomS, string name) : this()
        {
            IxRoomS = ixRoomS;
            Name = name;
        }

        public RoomSModel(tblRoomS infoRoomS) : this()
        {
            IxRoomS = infoRoomS.ixRoomS;
            Name = infoRoomS.sName;
        }
    }
}
