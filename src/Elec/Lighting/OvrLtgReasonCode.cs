namespace DorleRa.Elec.Lighting
{
    /// <summary>
    /// Override reason of a placed fixture (tblLtgL.iExempt); 0 means no override.
    /// </summary>
    public enum OvrLtgReasonCode
    {
        EXEMPT = 1
    }
}
