/*
 * Callback signatures for sender events, character commands and byte-array-to-list conversion.
 */
using System.Collections;

namespace CallbackDelegates
{
    internal delegate void SenderHandler(object Sender);

    internal delegate void CommandHandler(char cmd, bool rel, int param);

    internal delegate void ByteListHandler(byte[] src, ArrayList dst);
}
