namespace DorleRa.Utilities.Lisp
{
    /// <summary>
    /// Result-buffer type codes of the values a LISP call passes and returns.
    /// </summary>
    public enum AdsCode
    {
        RTREAL = 5001,
        RTSHORT = 5003,
        RTSTR = 5005,
        RT3DPOINT = 5009,
        RTLONG = 5010
    }
}
