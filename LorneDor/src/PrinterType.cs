/*
 * The printer models for Printer.PrinterType; the default value is PrinterUnknown.
 */
namespace LorneDor
{
    public enum PrinterType
    {
        PrinterUnknown,
        PrinterReplicatorDesktop,
        PrinterReplicatorMini,
        PrinterReplicatorZ18
    }
}
