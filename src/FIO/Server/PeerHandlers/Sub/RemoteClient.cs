/*
 * Handles every operation request from one connected game client on the sub server. Each handler
 * reads its request fields from the reader in a fixed order. A web API lookup by game token fills
 * the player field. Later requests use that player to find or create its frog. All shared state
 * sits on the SubServer singleton: the frogs and flies tables, the player-to-frog map, the set of
 * players mid-spawn and the spawn queue. If the player already owns a frog, the frog is rebound to
 * this connection and its score is resent. Otherwise a FrogToSpawn is queued, and the frog is
 * created elsewhere from that queue.
 */
using UnityEngine;
using System;
using System.Collections;
using Sybelor;
using Sybelor.Internals;
using Sellerel;
using LitJson;
using FIO.Commons.Models;
using FIO.Commons.Components;
using FIO.Server.Components;

namespace FIO.Server.PeerHandlers.Sub
{
    public class RemoteClient : IServerPeerHandler
    {
        /// <summary>
        /// Singletons cached once in the constructor, so both must already exist when a client
        /// connects.
        /// </summary>
        SubServer subServer;
        Game game;

        /// <summary>
        /// Null until a token lookup succeeds. The emoticon and spawn handlers check it before use.
        /// </summary>
        public Player player;
        /// <summary>
        /// Set to true once getRoomData has sent both snapshot packets. Nothing here resets it.
        /// </summary>
        public bool gotRoomData;

        public RemoteClient()
        {
            subServer = SubServer.instance;
            game = Game.instance;
        }

        public override void OnExpectedDisconnect(){
            SubServer.AddMessage("Client disconnected expectedly with network id: "+networkId);
        }

        public override void OnUnexpectedDisconnect(){
            SubServer.AddMessage("Client disconnected unexpectedly with network id: "+networkId);
        }

        public override void OnConnect(){
            SubServer.AddMessage("Client has connected with network id: "+networkId);
        }

        /// <summary>
        /// Dispatches on the operation code. Each case must read the same fields, in the same
        /// order, that the client wrote.
        /// </summary>
        public override void OnOperationRequest(OperationCode operationCode, Reader networkReader, Channel channel){

            Writer nw;
            bool autoRotate;
            int frogId, trueFrogId;
            FIO.Server.Helpers.FrogToSpawn newFrog;

            switch(operationCode){
                // Looks up the player by token through the API. On failure, the API error text
                // goes back as the operation error. On success, an empty error is sent first, and
                // then the reconnect takeover runs if this player already owns a frog.
                case OperationCode.setGameToken:

                    string lobbyGameToken = networkReader.ReadString();

                    Request request = new Request()
                    .secure(true)
                    .endpoint("/players/get_by_token_new");

                    Hashtable game_params = new Hashtable();
                    game_params.Add("gameToken",lobbyGameToken);

                    Api.Get(request
                        .parameters(game_params)
                        .onError(error=>{
                            PrepareAndSendOperationResponse(operationCode, channel, error);
                        })
                        .onSuccess(data=>{
                            player = JsonMapper.ToObject<Player>(data["data"].ToJson());
                            SubServer.AddMessage("Got player data for "+player.playername);

                            PrepareAndSendOperationResponse(operationCode, channel, string.Empty);

                            // Reconnect takeover. The previous connection, if still present, is
                            // told access came from another device. The frog's network id then
                            // moves to this connection, and the frog's current score is pushed to
                            // the new client.
                            if(subServer.playerIdToFrogId.ContainsKey(player.id)){

                                // A network id of 0 or less skips the notice. GetPeer may also
                                // return null when the old connection has already gone.
                                if(subServer.frogs[subServer.playerIdToFrogId[player.id]].frogData.networkId > 0){

                                    IServerPeerHandler serverPeerHandler = subServer.clientServer.GetPeer(subServer.frogs[subServer.playerIdToFrogId[player.id]].frogData.networkId);

                                    if(serverPeerHandler != null){
                                        serverPeerHandler.PrepareAndSendEvent(EventCode.accessFromOtherDevice, Channel.reliable);
                                    }
                                }

                                // Rebinding must follow the notice, because the notice looks up
                                // the old peer through this same network id.
                                subServer.frogs[subServer.playerIdToFrogId[player.id]].frogData.networkId = networkId;

                                // pointsUpdated layout: int frog id, int points, float multiplier.
                                nw = PrepareEvent(EventCode.pointsUpdated);
                                nw.WriteInt(subServer.playerIdToFrogId[player.id]);
                                nw.WriteInt(subServer.frogs[subServer.playerIdToFrogId[player.id]].points);
                                nw.WriteFloat(subServer.frogs[subServer.playerIdToFrogId[player.id]].multiplier);
                                SendEvent(Channel.reliable);
                            }
                        }));
                    break;

                case OperationCode.emoticon:
                    // The byte is read before the name check, so the reader is consumed either
                    // way.
                    byte emoticonIdx = networkReader.ReadByte();
                    if(player != null && player.playername != null && player.playername.Length > 0){

                        // Broadcast to all clients: name, player id, emoticon index, and the frog
                        // id, or 0 when the player has no frog yet.
                        Writer nw2 = subServer.clientServer.PrepareEvent(EventCode.emoticon);
                        nw2.WriteString(player.playername);
                        nw2.WriteInt(player.id);
                        nw2.WriteByte(emoticonIdx);

                        if(subServer.playerIdToFrogId.ContainsKey(player.id)){
                            nw2.WriteInt(subServer.playerIdToFrogId[player.id]);
                        } else {
                            nw2.WriteInt(0);
                        }

                        subServer.clientServer.BroadcastEvent(Channel.reliable);
                        // The sender also gets an empty-error response. Here it goes on the
                        // reliable channel, while the rejection goes on the request's channel.
                        PrepareAndSendOperationResponse(operationCode, Channel.reliable, string.Empty);
                    } else {
                        PrepareAndSendOperationResponse(operationCode, channel, "You must set your player name before sending an emoticon!");
                    }
                    break;

                case OperationCode.getRoomData:
                    // Room snapshot in two fragmented responses, each starting with a packet index
                    // byte. Index 0 carries the frogs and index 1 the flies. Each packet has a
                    // short count, then an int id and initial data per entry. For 3 frogs that is
                    // byte 0, short 3, then three id-plus-data entries.
                    nw = PrepareOperationResponse(operationCode, string.Empty);
                    nw.WriteByte(0); //packet index
                    nw.WriteShort((short)subServer.frogs.Count);
                    foreach(var frog in subServer.frogs){
                        nw.WriteInt(frog.Key);
                        frog.Value.frogData.WriteInitial(nw);
                    }
                    SendOperationResponse(Channel.reliableFragmented);

                    nw = PrepareOperationResponse(operationCode, string.Empty);
                    nw.WriteByte(1); //packet index
                    nw.WriteShort((short)subServer.flies.Count);
                    foreach(var fly in subServer.flies){
                        nw.WriteInt(fly.Key);
                        fly.Value.flyData.WriteInitial(nw);
                    }
                    SendOperationResponse(Channel.reliableFragmented);

                    gotRoomData = true;
                    break;

                case OperationCode.playerFrogSpawn_NEW:
                    // Asset index chosen by the client, taken as sent. Unlike playerFrogSpawn,
                    // this path uses the player already loaded by setGameToken and makes no API
                    // call.
                    byte assetName = networkReader.ReadByte();
                    autoRotate = networkReader.ReadBool();

                    try {

                        // The checks run in order: name present, not already queued, no existing
                        // frog. Only a request passing all three is queued.
                        if(player == null || player.playername == null || player.playername.Length <= 0){
                            PrepareAndSendOperationResponse(operationCode, channel, "Please enter your name and try again.");
                            return;
                        }

                        // playerIdsSpawning holds a player id from queueing until the spawner
                        // clears it. A second request in that window is rejected.
                        if(subServer.playerIdsSpawning.Contains(player.id)){
                            PrepareAndSendOperationResponse(operationCode, channel, "You are already spawning a frog...");
                            return;
                        }



                        // Same takeover as in setGameToken. The client gets pointsUpdated instead
                        // of an operation response, and nothing is queued.
                        if(subServer.playerIdToFrogId.ContainsKey(player.id)){
                            if(subServer.frogs[subServer.playerIdToFrogId[player.id]].frogData.networkId > 0){

                                IServerPeerHandler serverPeerHandler = subServer.clientServer.GetPeer(subServer.frogs[subServer.playerIdToFrogId[player.id]].frogData.networkId);

                                if(serverPeerHandler != null){
                                    serverPeerHandler.PrepareAndSendEvent(EventCode.accessFromOtherDevice, Channel.reliable);
                                }
                            }

                            subServer.frogs[subServer.playerIdToFrogId[player.id]].frogData.networkId = networkId;

                            nw = PrepareEvent(EventCode.pointsUpdated);
                            nw.WriteInt(subServer.playerIdToFrogId[player.id]);
                            nw.WriteInt(subServer.frogs[subServer.playerIdToFrogId[player.id]].points);
                            nw.WriteFloat(subServer.frogs[subServer.playerIdToFrogId[player.id]].multiplier);
                            SendEvent(Channel.reliable);
                            return;
                        }

                        // Captures this connection's network id so the spawned frog is bound to
                        // the requesting client.
                        newFrog = new FIO.Server.Helpers.FrogToSpawn();
                        newFrog.playerId = player.id;
                        newFrog.networkId = networkId;
                        newFrog.name = player.playername;
                        newFrog.assetName = assetName;
                        newFrog.autoRotate = autoRotate;

                        SubServer.AddMessage("Adding a frog to the spawn queue for "+networkId);
                        // Spawning is deferred. The frog is only queued here and is created
                        // elsewhere from this queue, which clears the spawning mark.
                        subServer.playerIdsSpawning.Add(player.id);
                        subServer.frogsSpawnQueue.Add(newFrog);

                    } catch(Exception ex){
                        // Logs the stack trace and returns the exception message as the operation
                        // error.
                        UnityEngine.Debug.LogError(ex.StackTrace);
                        PrepareAndSendOperationResponse(operationCode, channel, ex.Message);
                    }
                    break;

                case OperationCode.playerFrogSpawn:
                    // Reads frog id, game token and autoRotate. The lookup sends the token and
                    // frog id to a different endpoint than setGameToken uses, and it replaces the
                    // player field.
                    frogId = networkReader.ReadInt();
                    string gameToken = networkReader.ReadString();
                    autoRotate = networkReader.ReadBool();

                    Request frogs_request = new Request()
                    .secure(true)
                    .endpoint("/players/get_by_token");

                    Hashtable frog_params = new Hashtable();
                    frog_params.Add("gameToken",gameToken);
                    frog_params.Add("frogId",frogId);

                    Api.Get(frogs_request
                        .parameters(frog_params)
                        .onError(error=>{
                            PrepareAndSendOperationResponse(operationCode, channel, error);
                        })
                        .onSuccess(data=>{

                        // Any exception thrown inside the callback is answered with its message as
                        // the operation error.
                        try {
                            player = JsonMapper.ToObject<Player>(data["data"].ToJson());

                            // This path has no player-name check, unlike playerFrogSpawn_NEW.
                            if(subServer.playerIdsSpawning.Contains(player.id)){
                                PrepareAndSendOperationResponse(operationCode, channel, "You are already spawning a frog...");
                                return;
                            }

                            if(subServer.playerIdToFrogId.ContainsKey(player.id)){
                                if(subServer.frogs[subServer.playerIdToFrogId[player.id]].frogData.networkId > 0){

                                    IServerPeerHandler serverPeerHandler = subServer.clientServer.GetPeer(subServer.frogs[subServer.playerIdToFrogId[player.id]].frogData.networkId);

                                    if(serverPeerHandler != null){
                                        serverPeerHandler.PrepareAndSendEvent(EventCode.accessFromOtherDevice, Channel.reliable);
                                    }
                                }

                                subServer.frogs[subServer.playerIdToFrogId[player.id]].frogData.networkId = networkId;

                                nw = PrepareEvent(EventCode.pointsUpdated);
                                nw.WriteInt(subServer.playerIdToFrogId[player.id]);
                                nw.WriteInt(subServer.frogs[subServer.playerIdToFrogId[player.id]].points);
                                nw.WriteFloat(subServer.frogs[subServer.playerIdToFrogId[player.id]].multiplier);
                                SendEvent(Channel.reliable);
                            } else {
                                newFrog = new FIO.Server.Helpers.FrogToSpawn();
                                newFrog.playerId = player.id;
                                newFrog.networkId = networkId;
                                newFrog.name = player.playername;
                                // The asset is chosen by the server from the API's frogAssetName
                                // string, found in game.frogAssetNames. A name that is not found
                                // gives IndexOf -1, which falls back to index 0. A name at
                                // position 2 gives byte 2.
                                int assetIndex = game.frogAssetNames.IndexOf((string)data["frogAssetName"]);
                                newFrog.assetName = (byte)(assetIndex >= 0 ? assetIndex : 0);
                                newFrog.autoRotate = autoRotate;

                                SubServer.AddMessage("Adding a frog to the spawn queue for "+networkId);
                                subServer.playerIdsSpawning.Add(player.id);
                                subServer.frogsSpawnQueue.Add(newFrog);
                            }

                            // Logged on both branches, whether the frog was rebound or queued.
                            SubServer.AddMessage("player "+player.id+" updated successfully");

                        } catch(Exception ex){
                            UnityEngine.Debug.LogError(ex.StackTrace);
                            PrepareAndSendOperationResponse(operationCode, channel, ex.Message);
                        }

                        }));
                break;
                
                case OperationCode.setFrogHeading:
                // A frog id followed by two floats. Only the frog's owner can steer it. Any
                // exception here, such as a short packet, is swallowed with no response.
                try {
                    trueFrogId = networkReader.ReadInt();
                    if(subServer.frogs.ContainsKey(trueFrogId) && subServer.frogs[trueFrogId].frogData.playerId == player.id){
                        subServer.frogs[trueFrogId].mouseDown = true;
                        // C# evaluates arguments left to right, so the first float read becomes
                        // the first argument.
                        subServer.frogs[trueFrogId].OnSetHeading(networkReader.ReadFloat(), networkReader.ReadFloat());
                    }
                } catch(Exception){}
                break;
                
                case OperationCode.jumpFrog:
                // Same ownership check as setFrogHeading. Here mouseDown is cleared before the
                // jump, where setFrogHeading sets it.
                try {
                    trueFrogId = networkReader.ReadInt();
                    if(subServer.frogs.ContainsKey(trueFrogId) && subServer.frogs[trueFrogId].frogData.playerId == player.id){
                        subServer.frogs[trueFrogId].mouseDown = false;
                        subServer.frogs[trueFrogId].OnJumpFrog(networkReader.ReadFloat(), networkReader.ReadFloat());
                    }
                } catch(Exception){}
                break;

                default :
                // Every unlisted operation code gets this error as its response.
                PrepareAndSendOperationResponse(operationCode, channel, "This operation is not handled by this server...");
                break;
            }
        }
    }
}
