/*
 * Runs a headless test client: on start it sets LocalSub as the client's peer handler type and
 * connects over UDP to ipAddress, and the error callback logs and quits the application. Each
 * frame, Update checks two realtime deadlines, one to send a reliable getRoomData request and one
 * to write a log block. All output goes through Log, which echoes to the console and appends a
 * timestamped line to a per-run file.
 */
using System;
using UnityEngine;
using System.IO;
using Sybelor;
using Sybelor.Internals;
using FIO.Server.Helpers;
using FIO.Server.PeerHandlers.TestClient;
namespace FIO.Server.Components {
    public class TestClientServer : MonoBehaviour {
        public Client client;
        public string ipAddress;

        /// <summary>
        /// Captured once at construction; its Ticks value makes the log file name unique per run.
        /// </summary>
        DateTime startTime = DateTime.Now;
        string logFile = string.Empty;

        public float getRoomDataInverval = 30f;
        /// <summary>
        /// The first deadline is fixed at 30 seconds of realtime, so editing getRoomDataInverval
        /// only changes the spacing of later requests.
        /// </summary>
        float nextGetRoomData = 30f;

        public float logInteval = 5f;
        float nextLog = 5f;

        void Awake() {
            instance = this;
        }

        void Start() {
            Application.targetFrameRate = 30;
            Debug.Log("game data path: "+Application.dataPath);
            logFile = Application.dataPath + "/log-"+startTime.Ticks+".log";
            Debug.Log("log file name: "+logFile);
            Log("Setting up test client...");
            client.SetClientPeerHandlerType<LocalSub>();
            client.Connect(ipAddress, GlobalSettings.subServerClientPort_Udp, null, delegate(string err) {
                Log("Failed to connect ("+err+"). Exiting...");
                Application.Quit();
            });
        }

        void Update() {
            if(Time.realtimeSinceStartup > nextGetRoomData) {
                nextGetRoomData = Time.realtimeSinceStartup + getRoomDataInverval;
                Log("Getting room data...");
                client.PrepareAndSendOperationRequest(OperationCode.getRoomData, Channel.reliable, null);
            }
            if(Time.realtimeSinceStartup > nextLog) {
                nextLog = Time.realtimeSinceStartup + logInteval;
                string logData = "==== START LOG DATA ====\n";
                logData += "==== END LOG DATA ====";
                Log(logData);
            }
        }

        public void Log(string message) {
            Console.WriteLine(message);
            File.AppendAllText(logFile, "[" + DateTime.Now.ToShortDateString() +" "+ DateTime.Now.ToShortTimeString() + "] " + message + "\n");
        }

        public static TestClientServer instance { get; private set; }
    }
}
