// Stand-in for the Windows CE device API (Microsoft.WindowsCE.Forms): the hardware keys of a device.
namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// The application keys of a device, valued as the key codes they send.
    /// </summary>
    public enum HardwareKeys
    {
        None = 0,
        ApplicationKey1 = 193,
        ApplicationKey2 = 194,
        ApplicationKey3 = 195,
        ApplicationKey4 = 196,
        ApplicationKey5 = 197,
        ApplicationKey6 = 198,
    }
}
