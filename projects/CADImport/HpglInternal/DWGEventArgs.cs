/*
 * Declares three callbacks: a sender notice, a path command with a flag and a parameter, and a
 * transfer from a byte array into an ArrayList.
 */
using System.Collections;

namespace HpglInternal
{
	internal delegate void NotifyHandler(object Sender);
	internal delegate void PathCommandHandler(char cmd, bool rel, int param);
	internal delegate void BufferTransferHandler(byte[] src, ArrayList dst);
}
