/*
 * Client-side network handler that turns server events and operation responses into changes to the
 * running game. Spawn events and room-data responses take frog and fly objects from Game, register
 * them by network id and load their initial state; update events route each record's delta into
 * the matching object's data. Kill and timeout events record ids in bounded lists so later spawns
 * for those ids are ignored. Connection callbacks show or hide the emoticon menu and clear the
 * lobby token state. The two scratch data objects exist only to read past records the game does
 * not take.
 */
using Sybelor;
using UnityEngine;
using System;
using Sybelor.Internals;
using FIO.Commons.Components;
using FIO.Commons.Enums;
using FIO.Commons.Models;
using FIO.Server.Helpers;

namespace FIO.Server.PeerHandlers.Client {
    public class LocalSub : IClientPeerHandler {
        /// <summary>
        /// Scratch instances: reading a record into them advances the reader past an id that is
        /// unknown, dead or already spawned, keeping the following records aligned.
        /// </summary>
        FlyData flyData = new FlyData();
        FrogData frogData = new FrogData();

        public override void OnConnect() {
            Debug.Log("connected...");

            // The emoticon button only appears when the player has not disabled emoticons.
            if(Game.instance.player.emoticons != PlayerEmoticons.disabled) UIManager.instance.emoticonMenuButton.FadeIn();
        }

        /// <summary>
        /// Hides and closes the emoticon UI before clearing the token; the unexpected path below
        /// does the same steps in the same order.
        /// </summary>
        public override void OnExpectedDisconnect() {
            UIManager.instance.emoticonMenuButton.FadeOut();
			UIManager.instance.EmoticonsMenu_Close();

            // Clearing the flag and the value together leaves the lobby with no game token after
            // any disconnect, expected or not.
            UIManager.instance.gameTokenSet = false;
            UIManager.instance.lobbyGameToken = string.Empty;
            Debug.Log("disconnected expectedly...");
        }

        public override void OnUnexpectedDisconnect() {
            UIManager.instance.emoticonMenuButton.FadeOut();
            UIManager.instance.EmoticonsMenu_Close();
            UIManager.instance.gameTokenSet = false;
            UIManager.instance.lobbyGameToken = string.Empty;
            Debug.Log("disconnected unexpectedly...");
        }

        public override void OnEvent(EventCode eventCode, Reader networkReader, Channel channel) {
            int id;
            Game game = Game.instance;
            UIManager ui = UIManager.instance;
            switch(eventCode) {
                case EventCode.emoticon:
                    // All four fields are read before the visibility filter, so the packet is
                    // consumed even when the emoticon is not shown.
                    string name = networkReader.ReadString();
                    int pid = networkReader.ReadInt();
                    byte emoticon = networkReader.ReadByte();
                    id = networkReader.ReadInt();
                    if (Game.instance.player.emoticons != PlayerEmoticons.disabled)
                    {
                        switch (Game.instance.player.emoticons)
                        {
                            case PlayerEmoticons.all:
                                UIManager.instance.Emoticons_AddLiveEntry(name, pid, emoticon);
                                if (game.frogCollection.ContainsKey(id))
                                    game.frogCollection[id].OnEmoticon(emoticon);
                                break;
                            // Friends-only still shows the local player's own emoticons through
                            // the pid comparison.
                            case PlayerEmoticons.friends_only:
                                if (game.friendPlayerids.Contains(pid) || Game.instance.player.id == pid)
                                {
                                    UIManager.instance.Emoticons_AddLiveEntry(name, pid, emoticon);
                                    if (game.frogCollection.ContainsKey(id))
                                        game.frogCollection[id].OnEmoticon(emoticon);
                                }
                                break;
                        }
                    }
                    break;

                case EventCode.accessFromOtherDevice:
                    // The connection is dropped before the dialog opens; closing the dialog quits
                    // the game.
                    Disconnect();
                    ui.Dialog_Open("Oops! Something went wrong...", "It looks like you are trying to play Frogar.io on more than one device using the same player account. It is only possible to play Frogar.io on one account at a time. Please close the game and try again.", delegate {
                        Game.Quit();
                    }, "Close");
                    break;

                case EventCode.frogsUpdated:
                    // Payload: a short count, then for each frog an int id followed by a tagged
                    // delta ending in 0xFF.
                    short frogUpdateCount = networkReader.ReadShort();
                    for(short i = 0; i < frogUpdateCount; i++) {
                        id = networkReader.ReadInt();
                        if(game.frogCollection.ContainsKey(id)) {
                            // Flies are sampled before and after the delta so OnFliesChange fires
                            // only when the count actually changed, e.g. 12 to 15, and not for
                            // position-only updates.
                            int oldFlies = game.frogCollection[id].frogData.flies;
                            game.frogCollection[id].frogData.ReadUpdate(networkReader);
                            if(game.frogCollection[id].frogData.flies != oldFlies) game.frogCollection[id].OnFliesChange();
                        }
                        else {
                            // Unknown id: the delta is read into the scratch object and discarded,
                            // which keeps the next record's id aligned.
                            frogData.ReadUpdate(networkReader);
                        }
                    }
                    break;

                case EventCode.fliesUpdated:
                    short flyUpdateCount = networkReader.ReadShort();
                    for(short i = 0; i < flyUpdateCount; i++) {
                        id = networkReader.ReadInt();
                        if(game.flyCollection.ContainsKey(id)) {
                            // Known flies apply the delta directly to their own flyData; no change
                            // callback is raised for flies.
                            game.flyCollection[id].flyData.ReadUpdate(networkReader);
                        }
                        else {
                            flyData.ReadUpdate(networkReader);
                        }
                    }
                    break;

                case EventCode.frogSpawned:
                    // One frog per event; ids in the killed list or already spawned are dropped so
                    // a late spawn cannot bring back a frog.
                    id = networkReader.ReadInt();
                    if (game.frogKilledCollection.Contains(id)) break;
                    if(game.frogCollection.ContainsKey(id)) break;

                    //frog already exists in game, so list it in the frogCollection and assign local data

                    Frogs.Components.Frog frog = game.ConsumeFrog();

                    game.frogCollection[id] = frog;
                    
                    frog.frogId = id;
                    // Reset before ReadInitial so the frog starts from zeroed data whatever it
                    // held; ReadInitial then syncs the shadows so nothing is resent.
                    frog.frogData.Reset();
                    frog.frogData.ReadInitial(networkReader);

                    // Called after the insert above, so the count includes the new frog.
                    game.SetFrogCount(game.frogCollection.Count);
                    frog.OnSpawn();
                    game.frogCollection[id] = frog;
                    // Both lookup maps are filled from the freshly read playerId, giving the
                    // frog-to-player and player-to-frog mapping in either direction.
                    game.frogIdToPlayerId[frog.frogId] = frog.frogData.playerId;
                    game.playerIdToFrogId[frog.frogData.playerId] = frog.frogId;
                    frog.name = frog.frogData.name;
                    break;

                case EventCode.fliesSpawned:
                    // Unlike frogSpawned, this event carries a short count of fly records.
                    short spawnCount = networkReader.ReadShort();
                    for(short i = 0; i < spawnCount; i++) {
                        //spawning flies
                        id = networkReader.ReadInt();
                        // Skipped flies still have their initial record read into the scratch
                        // object, since the loop must stay aligned for the next id.
                        if (game.flyKilledCollection.Contains(id) || game.flyCollection.ContainsKey(id)) {
                            flyData.ReadInitial(networkReader);
                            continue;
                        }

                        //fly already exists in game, so list it in the flyCollection and assign local data
                        Flies.Components.Fly fly = game.ConsumeFly();

                        game.flyCollection[id] = fly;

                        // Each spawned fly gets a random rotation between 0 and 359 degrees and a
                        // random entry from flyColors; the integer Range excludes its upper bound,
                        // so the index stays within the array.
                        fly.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0f, 359f));
                        fly.SetColor(game.flyColors[UnityEngine.Random.Range(0, game.flyColors.Length)]);

                        fly.flyId = id;

                        fly.flyData.Reset();
                        fly.flyData.ReadInitial(networkReader);
                        fly.OnSpawn();
                        game.flyCollection[id] = fly;
                    }
                    break;

                case EventCode.frogKilled:
                    id = networkReader.ReadInt();
                    // The killed list keeps at most 150 ids: adding the 151st drops the oldest at
                    // index 0. Spawn and room-data handling check it to ignore ids that have
                    // already died.
                    game.frogKilledCollection.Add(id);
                    if (game.frogKilledCollection.Count > 150)
                        game.frogKilledCollection.RemoveAt(0);

                    if(game.frogCollection.ContainsKey(id))
                        game.frogCollection[id].OnKill(networkReader.ReadFloat(), networkReader.ReadFloat(), true);
                    break;
                case EventCode.frogTimedOut:
                    // Timeouts go into the same bounded killed list as kills, so a timed-out frog
                    // is also refused on later spawns.
                    id = networkReader.ReadInt();
                    game.frogKilledCollection.Add(id);
                    if (game.frogKilledCollection.Count > 150)
                        game.frogKilledCollection.RemoveAt(0);

                    if (game.frogCollection.ContainsKey(id))
                        game.frogCollection[id].OnTimeOut();
                    break;

                case EventCode.flyKilled:
                    id = networkReader.ReadInt();
                    // Flies keep a longer history, up to 1000 ids, with the same oldest-first
                    // eviction.
                    game.flyKilledCollection.Add(id);
                    if (game.flyKilledCollection.Count > 1000)
                        game.flyKilledCollection.RemoveAt(0);

                    if(game.flyCollection.ContainsKey(id)) {
                        game.flyCollection[id].OnKill();
                    } //no else here, because flies are being sent to every player immediately on spawn atm
                    break;
                case EventCode.flyTimedOut:
                    id = networkReader.ReadInt();
                    game.flyKilledCollection.Add(id);
                    if (game.flyKilledCollection.Count > 1000)
                        game.flyKilledCollection.RemoveAt(0);

                    if (game.flyCollection.ContainsKey(id))
                    {
                        game.flyCollection[id].OnTimeOut();
                    } //no else here, because flies are being sent to every player immediately on spawn atm
                    break;

                case EventCode.pointsUpdated:
                    id = networkReader.ReadInt();
                    if(game.frogCollection.ContainsKey(id))
                        game.frogCollection[id].OnPointsUpdated(networkReader.ReadInt(), networkReader.ReadFloat());
                    break;

                case EventCode.liveRankingUpdated:
                    ui.LiveRanking_LoadData(networkReader);
					break;

                case EventCode.endOfGamePhase:
                    // Stats are parsed from the reader now; only opening the end-of-game lobby is
                    // deferred by 0.5 through Game.Queue, while the game count is incremented at
                    // once.
                    EndOfGameStats stats = new EndOfGameStats(networkReader);

                    Game.Queue(delegate {
                        ui.Lobby_Open_EndOfGame(stats);
                    }, 0.5f);

					Game.instance.IncrementCurrentGameCount();

                    break;
                case EventCode.revengeListUpdated:
                    // The list is rebuilt from scratch each time; the count is a byte, so at most
                    // 255 entries, each an int player id and a float, keyed by that id.
                    game.revengeList.Clear();

                    byte count = networkReader.ReadByte();
                    for (int i = 0; i < count; i++)
                    {
                        Commons.Helpers.Revenge revenge = new Commons.Helpers.Revenge(networkReader.ReadInt(), networkReader.ReadFloat());
                        game.revengeList.Add(revenge.playerid, revenge);
                    }
                    break;
                case EventCode.revenge:
                    game.mainCamera.targetFrog.PlayOneShot(game.frogMultikillClip);
                    ui.AddCentralFloatingMessage("revenge!",ui.revengeMessageColor);
                    break;
                case EventCode.kill:
                    ui.FrogKillComboIncrement();
                    break;
                default:
                    Debug.LogErrorFormat("Incomming event for {0}, which is currently not handled...", eventCode);
                    break;

            }
        }

        /// <summary>
        /// The error text is used only in the log for unhandled codes.
        /// </summary>
        public override void OnOperationResponse(OperationCode operationCode, Reader reader, Channel channel, string error = "") {
            Game game = Game.instance;
            UIManager ui = UIManager.instance;
            switch(operationCode) {
                case OperationCode.getRoomData:
                    // Response is a packet index (0x00 frogs, 0x01 flies) then a count of records;
                    // any other type is left unread.
                    byte packetIndex = reader.ReadByte();
                    // recordCount is read before the record type is known, so both record loops
                    // share it.
                    short recordCount = reader.ReadShort();
                    switch(packetIndex) {
                        case 0x00:
                            //frogs
                            for(short i = 0; i < recordCount; i++) {
                                int id = reader.ReadInt();
                                // Same skip rule as the spawn events: known or killed frogs are
                                // read into the scratch frogData so the following records stay
                                // aligned.
                                if (game.frogKilledCollection.Contains(id) || game.frogCollection.ContainsKey(id)) {
                                    frogData.ReadInitial(reader);
                                    continue;
                                }

                                //frog already exists in game, so list it in the frogCollection and assign local data
                                Frogs.Components.Frog frog = game.ConsumeFrog();
                                game.frogCollection[id] = frog;

                                frog.frogId = id;
                                frog.frogData.Reset();
                                frog.frogData.ReadInitial(reader);

                                game.SetFrogCount(game.frogCollection.Count);
                                frog.OnSpawn();
                                game.frogCollection[id] = frog;
                                game.frogIdToPlayerId[frog.frogId] = frog.frogData.playerId;
                                game.playerIdToFrogId[frog.frogData.playerId] = frog.frogId;
                                frog.name = frog.frogData.name;
                            }
                            break;

                        case 0x01:
                            //flies
                            for(short i = 0; i < recordCount; i++) {
                                //spawning flies
                                int id = reader.ReadInt();
                                if (game.flyKilledCollection.Contains(id) || game.flyCollection.ContainsKey(id)) {
                                    flyData.ReadInitial(reader);
                                    continue;
                                }

                                //fly already exists in game, so list it in the flyCollection and assign local data
                                Flies.Components.Fly fly = game.ConsumeFly();

                                // Fly handling repeats the fliesSpawned path, including the random
                                // rotation and color.
                                game.flyCollection[id] = fly;

                                fly.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0f, 359f));
                                fly.SetColor(game.flyColors[UnityEngine.Random.Range(0, game.flyColors.Length)]);

                                fly.flyId = id;

                                fly.flyData.Reset();
                                fly.flyData.ReadInitial(reader);
                                fly.OnSpawn();
                                game.flyCollection[id] = fly;
                            }
                            break;
                    }
                    break;

                // Responses listed here need no client-side handling; any other code is logged
                // with its error text below.
                case OperationCode.playerFrogSpawn: //this will happen when authenticating and wanting to spawn. the server has already sent us our frog data, so we don't need to do anything
                case OperationCode.emoticon:
                case OperationCode.playerFrogSpawn_NEW:
                case OperationCode.setGameToken:
                    break;

                default:
                    Debug.LogErrorFormat("Unhandled operation response for {0}. Error: {1}", operationCode, error);
                    break;
            }
        }

    }
}
