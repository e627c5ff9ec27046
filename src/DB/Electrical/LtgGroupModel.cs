using DorleRa.DB.Electrical;

namespace DorleRa.DB.Electrical
{
    // Properties
    public class LtgGroupModel
    {
        public int IxLtgGroup { get;  set; }         // Unique group index
        public string Name { get; set; }             // Name of the lighting group
        public int Number { get; set; }              // Group number

        // ixRoom - rather than a foreign index, this might correspond to a list
        public int? IxRoomL { get; set; }             // Room index
        public bool SubtractAreaFromRoom { get; set; } // Subtract area from room

        /// <summary>
        /// Measurements are nullable so that a missing value is kept distinct from zero.
        /// </summary>
        public double? Area { get; set; }             // Area
        public double? Length { get; set; }           // Length
        public double? Height { get; set; }           // Height
        public double? MountingHeight { get; set; }   // Mounting height

        public double? ThrowDistance { get; set; }    // Throw distance

        // ixIlluminanceCategory - this may correspond to an item in an ILLUMINANCE_CATEGORY table.
        public string IlluminanceCategory { get; set; } // Illuminance category

        public double? LightingPowerDensity { get; set; } // Lighting power density

        // Placement values
        public double? LabelX { get; set; } // X coordinate of label
        public double? LabelY { get; set; } // Y coordinate of label

        public double? LeaderEndX { get; set; } // X coordinate of leader end
        public double? LeaderEndY { get; set; } // Y coordinate of leader end

        public double? LeaderKinkX { get; set; } // X coordinate of leader kink
        public double? LeaderKinkY { get; set; } // Y coordinate of leader kink

        /// <summary>
        /// Strings start empty rather than null, and every measurement and placement value starts
        /// null, meaning not set.
        /// </summary>
        public LtgGroupModel()
        {
            IxLtgGroup = 0;
            Name = string.Empty;
            Number = 0;
            IxRoomL = null;
            SubtractAreaFromRoom = false;
            Area = null;
            Length = null;
            Height = null;
            MountingHeight = null;
            ThrowDistance = null;
            IlluminanceCategory = string.Empty;
            LightingPowerDensity = null;
            LabelX = null;
            LabelY = null;
            LeaderEndX = null;
            LeaderEndY = null;
            LeaderKinkX = null;
            LeaderKinkY = null;
        }

        /// <summary>
        /// Chains to the default constructor, so ThrowDistance and the label and leader coordinates
        /// stay null; only the record's listed fields are copied.
        /// </summary>
        public LtgGroupModel(tblLtgGroup infoLtgGroup):this()
        {
            IxLtgGroup = infoLtgGroup.ixLtgGroup;
            Name = infoLtgGroup.sName;
            Number = infoLtgGroup.iNumber;
            IxRoomL = infoLtgGroup.ixRoomL;
            SubtractAreaFromRoom = infoLtgGroup.bSubtractAreaFromRoom;
            Area = infoLtgGroup.dArea;
            IlluminanceCategory = infoLtgGroup.sIlluminanceCategory;
            LightingPowerDensity = infoLtgGroup.dLightingPowerDensity;

            Height = infoLtgGroup.dHeight;
            Length = infoLtgGroup.dLength;
            MountingHeight = infoLtgGroup.dMountingHeight;
        }
    }
}
