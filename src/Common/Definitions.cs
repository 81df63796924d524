/*
 * Declares the control-type and transmit-mode enumerations.
 */
namespace Torbetor.Common
{
    public enum ControlType
    {
        RS232,
        IR,
        DC12V,
        Unknown,
        /// <summary>
        /// Set explicitly to -1, outside the implicit values 0 to 3.
        /// </summary>
        DEVICE_DEFAULT = -1
    };
    public enum TransmitMode
    {
        Repeat,
        Sequential,
        Simultaneous,
        UnKnown,
        Alarm
    };
}
