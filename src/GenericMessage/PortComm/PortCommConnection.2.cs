using System.Net.Sockets;

namespace quaravel.IntegratedMarketing.GenericMessage.PortComm
{
	/// <summary>
	/// Port communication connection event handler.
	/// <pr>Create Date: 2013-5-30 </pr>
	/// <pr>Modify Date: 2013-5-30 </pr> 
	/// </summary>
	/// <param name="sender">
	/// Port communication connection: The PortCommConnection which the event results from.
	/// </param>
	/// <param name="message">
	/// DataMessage class: The data messages.
	/// </param> 
	public delegate void MessageReceivedEventHandler(PortCommConnection sender, MessageBase message);
}
