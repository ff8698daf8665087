/*
 * Bit flags that select how SendCANCommand sends a command; they combine, so WithReply |
 * CalcTimeout passes 0x21.
 */
using System;

namespace ELBELIA.Devices.HM800.Commands
{
    [Flags]
    internal enum CommandType
    {
        NotSet = 0x00,

        WithReply = 0x01,

        NoReply = 0x02,

        WithReplyForceMultiPacket = 0x04,

        WithReplyNoTimeout = 0x08,

        Unsolicited = 0x10,

        CalcTimeout = 0x20,
    }
}
