/*
 * Default handler that Client installs in Awake; it ignores every notification, including the
 * testing event.
 */
using UnityEngine;
using Sybelor.Internals;

namespace Sybelor
{
	public class ClientPeerHandler : IClientPeerHandler
	{
		public override void OnConnect()
		{

		}

		public override void OnExpectedDisconnect()
		{

		}

		public override void OnUnexpectedDisconnect()
		{

		}

        public override void OnEvent(EventCode eventCode, Reader reader, Channel channel)
        {
            switch (eventCode)
            {
                case EventCode.testing:
                    break;
            }
        }
    }
}
