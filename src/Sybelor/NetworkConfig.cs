/*
 * Initializes the transport and sets up the channel list once per instance. InitOnce calls
 * NetworkTransport.Init with globalConfig and gives connectionConfig six channels in a fixed
 * order.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Sybelor
{
	public class NetworkConfig : MonoBehaviour
	{
		public GlobalConfig globalConfig;
		public ConnectionConfig connectionConfig;
		private bool initialized = false;

		[HideInInspector] public float highPriorityQueueSendInterval = 0.033f;
		[HideInInspector] public float mediumPriorityQueueSendInterval = 0.1f;
		[HideInInspector] public float lowPriorityQueueSendInterval = 0.2f;

		public void InitOnce()
		{
			if (!initialized)
			{
				initialized = true;
				NetworkTransport.Init(globalConfig);
				// Clearing drops channels set in the inspector, so ids 0 to 5 are the six added
				// below in order. Client sends with (int)channel as the id.
				connectionConfig.Channels.Clear();
				connectionConfig.AddChannel(QosType.Reliable);
				connectionConfig.AddChannel(QosType.ReliableFragmented);
				connectionConfig.AddChannel(QosType.ReliableSequenced);
				connectionConfig.AddChannel(QosType.Unreliable);
				connectionConfig.AddChannel(QosType.UnreliableFragmented);
				connectionConfig.AddChannel(QosType.UnreliableSequenced);
			}
		}
	}
}
