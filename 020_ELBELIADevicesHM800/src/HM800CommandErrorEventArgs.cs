using System;
using System.ComponentModel;
using ELBELIA.Devices.HM800;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    ///     Event args containing the command error information.
    /// </summary>
    public class HM800CommandErrorEventArgs : EventArgs
    {
        #region Constants and Fields

        /// <summary>
        /// Shared by all instances, so the error code table is built once per process.
        /// </summary>
        private static readonly HM800ErrorProvider ErrorProvider = new HM800ErrorProvider();

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="HM800CommandErrorEventArgs" /> class.
        /// </summary>
        /// <param name="commandId"> The command id that is associated with the error. </param>
        /// <param name="moduleAddress"> The module address that this error comes from. </param>
        /// <param name="control"> The control block that was sent with the original command message. </param>
        /// <param name="hmErrorCode"> The hm 800 error code. </param>
        /// <param name="win32ErrorCode"> The win 32 error code. </param>
        public HM800CommandErrorEventArgs(short commandId, byte moduleAddress, byte control, int hmErrorCode,
            int win32ErrorCode)
        {
            CommandId = commandId;
            Address = moduleAddress;
            HMErrorCode = hmErrorCode;
            Win32ErrorCode = win32ErrorCode;
            // An ELBELIA error code of 0 means the failure came from Windows, so the Win32 code
            // is turned into a Win32Exception; any other value goes through the HM800 error table.
            Exception = hmErrorCode == 0
                ? new Win32Exception(win32ErrorCode)
                : ErrorProvider.GetExceptionFromErrorCode(hmErrorCode);
            Control = control;
        }

        /// <summary>
        /// Overload with no control block; it passes 0 as the control value.
        /// </summary>
        public HM800CommandErrorEventArgs(byte commandId, byte moduleAddress, int hmErrorCode, int win32ErrorCode)
            : this(commandId, moduleAddress, 0, hmErrorCode, win32ErrorCode)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the command id that is associated with the error.
        /// </summary>
        public short CommandId { get; set; }

        /// <summary>
        ///     Gets or sets the control block from the request message.
        /// </summary>
        public byte Control { get; set; }

        /// <summary>
        ///     Gets the exception equivalent from the error codes.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        ///     Gets the hm 800 error code.
        /// </summary>
        public int HMErrorCode { get; private set; }

        /// <summary>
        ///     Gets or sets the module id that this error comes from.
        /// </summary>
        public byte Address { get; set; }

        /// <summary>
        ///     Gets the win 32 error code.
        /// </summary>
        public int Win32ErrorCode { get; private set; }

        #endregion
    }
}
