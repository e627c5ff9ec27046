/*
 * Lists project scopes, valued 0, 1 and 2 in declaration order.
 */
namespace DorleRa.Elec.Lighting
{
    public enum ProjectType
    {
        NEW_CONSTRUCTION, ADDITION, ALTERATIONS
    }
}
