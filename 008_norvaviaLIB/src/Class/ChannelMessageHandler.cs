using System;
using norvavia.LIB;
using norvavia.LIB.Class;

namespace norvavia.LIB.Class {
	/// <summary>
	/// Delegate using by channel to manage messages
	/// </summary>
	public delegate void ChannelMessageHandler(object sender, IChannelEventArgs e);
}
