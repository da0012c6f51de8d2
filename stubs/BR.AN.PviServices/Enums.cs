// Stand-in for the PVI services library (BR.AN.PviServices): its enumerations.
using System;

namespace BR.AN.PviServices
{
    /// <summary>
    /// Access of a variable. Flags: ReadWrite = Read | Write. The value 4 is left free, callers use
    /// (Access)4 as a flag of their own.
    /// </summary>
    [Flags]
    public enum Access
    {
        No = 0,
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write,
        Event = 8
    }

    /// <summary>
    /// PLC data type of a value. Unknown until a variable is connected.
    /// </summary>
    public enum DataType
    {
        Unknown = 0,
        Bool,
        SInt,
        Int,
        DInt,
        USInt,
        Byte,
        UInt,
        UDInt,
        Real,
        String
    }

    /// <summary>
    /// Connection device of a Cpu. The callers spell the same device in three ways
    /// (TcpIp/ETHERNET, Serial/SerialPort/COM, Can/CAN): each spelling has the device's one value.
    /// </summary>
    public enum DeviceType
    {
        UNKNOWN = 0,
        TcpIp = 1,
        ETHERNET = 1,
        Serial = 2,
        SerialPort = 2,
        COM = 2,
        Can = 3,
        CAN = 3
    }

    /// <summary>
    /// What an event reports (PviEventArgs.Action).
    /// </summary>
    public enum PviAction
    {
        Connect,
        ReadValue,
        WriteValue,
        ValueChanged,
        DataValidated
    }
}
