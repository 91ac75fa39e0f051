/*
 * Connection handler for a test client. It logs the connect and quits the application on either
 * kind of disconnect. Events and operation responses are ignored.
 */
using UnityEngine;
using Sybelor;
using Sybelor.Internals;
using Sellerel;

using FIO.Server.Components;

namespace FIO.Server.PeerHandlers.TestClient
{
    public class LocalSub : IClientPeerHandler
    {
        public override void OnConnect(){
            TestClientServer.instance.Log("connected");
        }

        public override void OnEvent(EventCode eventCode, Reader networkReader, Channel channel){

        }

        public override void OnOperationResponse(OperationCode operationCode, Reader networkReader, Channel channel, string error){
        }

        public override void OnExpectedDisconnect(){
            TestClientServer.instance.Log("Disconnected (expectedly). Exiting...");
            // The process exits as soon as the link closes. In the Unity editor, Application.Quit
            // has no effect.
            Application.Quit();
        }

        public override void OnUnexpectedDisconnect(){
            TestClientServer.instance.Log("Disconnected (unexpectedly). Exiting...");

            Application.Quit();
        }

    }
}
