/*
 * Carries a MainWindowMsgType to recipients through the default messenger. Close is currently the
 * only value, so each message sent is a close request.
 */
using GalaSoft.MvvmLight.Messaging;

namespace ELBELIA.PluginManager.Messaging
{
    //-------------------------------------------------------------------------------
    public enum MainWindowMsgType
    {
        Close,
    }
    //-------------------------------------------------------------------------------
    public class MainWindowMsg
    {
        //-------------------------------------------------------------------------------
        public MainWindowMsg(MainWindowMsgType type)
        {
            // The setter is private, so the type is fixed once the message is built.
            MsgType = type;
        }
        //-------------------------------------------------------------------------------
        public MainWindowMsgType MsgType { get; private set; }
        //-------------------------------------------------------------------------------
        public void Send()
        {
            Messenger.Default.Send(this);
        }
    }
}
