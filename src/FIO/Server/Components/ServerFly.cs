using System.Collections.Generic;
using UnityEngine;
using Sybelor;
using Sybelor.Internals;
using FIO.Commons.Components;
using FIO.Frogs.Components;
using FIO.Server.Helpers;
using FIO.Flies.Helpers;

namespace FIO.Server.Components
{
	/**
		*  ServerFly is serverside, handling map spawn points and all game logic.
	**/
	public class ServerFly : MonoBehaviour
	{

		public int flyId;
		public FlySpawnPoint spawnPoint;
		public bool canTimeout = false;

		// private variables and useful variables
		private Game game;
		private SubServer server;
		private float lifeTime = 0f;

		public FlyData flyData = new FlyData();
		public List<int> congestion = new List<int>();
		/// <summary>
		/// The id the fly last snapped to, so the snap happens once per new target.
		/// </summary>
		private int targetFrogSet = -1;

		/// <summary>
		/// 0 means unclaimed. Unclaim clears the value only if the caller is the current claimant.
		/// </summary>
		public int claimed { get; private set; }
		public bool killed { get; private set; }

		public void Congest(int frogId)
		{
			if (!congestion.Contains(frogId))
			{
				congestion.Add(frogId);
			}
		}

		public void Uncongest(int frogId)
		{
			if (congestion.Contains(frogId))
			{
				congestion.Remove(frogId);
			}
		}

		public void Claim(int frogId)
		{
			claimed = frogId;
		}

		public void Unclaim(int frogId)
		{
			if (claimed == frogId)
			{
				claimed = 0;
			}
		}

		/**
			*  Awake is called when the game object is initialised
		**/
		private void Awake()
		{
			game = Game.instance;
			server = SubServer.instance;
		}

		/**
			*  Update is called once per frame
		**/
		private void Update()
		{
			// A claimed fly never times out. realtimeSinceStartup ignores timeScale.
			if (canTimeout && Time.realtimeSinceStartup > lifeTime && claimed == 0)
			{
				Kill(true);
			}
			else
			{
				if (flyData.targetFrogId != 0 && targetFrogSet != flyData.targetFrogId && server.frogs.ContainsKey(flyData.targetFrogId))
				{
					targetFrogSet = flyData.targetFrogId;
					// The fly jumps to its target frog's position, and the new start position is
					// recorded for flyData.
					transform.position = server.frogs[flyData.targetFrogId].transform.position;
					flyData.startPosX = transform.position.x;
					flyData.startPosY = transform.position.y;
				}
			}
		}

		/**
			*  Called when the fly is spawned - either by map, or a frog spawning one
		**/
		public void OnSpawn()
		{
			killed = false;
			claimed = 0;
			targetFrogSet = -1;
			congestion.Clear();
			transform.position = new Vector3(flyData.startPosX, flyData.startPosY, 0f);
			if (canTimeout)
			{
				// The lifetime is spread between 75 and 125 percent of flyLifeTime so that spawned
				// flies do not all expire together.
				lifeTime = Time.realtimeSinceStartup + Random.Range(game.flyLifeTime * 0.75f, game.flyLifeTime * 1.25f);
			}
		}

		/**
			*  Kills the fly
			*  	timeout 	 : bool 	 : whether the fly was killed by timing out
		**/
		public void Kill(bool timeout = false)
		{
			// Kill is idempotent, so the event is broadcast and the fly is pooled only once.
			if (killed)
			{
				return;
			}
			killed = true;

			EventCode evCode = timeout ? EventCode.flyTimedOut : EventCode.flyKilled;
			Writer evWriter = server.clientServer.PrepareEvent(evCode);
			evWriter.WriteInt(flyId);
			// The reliable sequenced channel keeps kill and timeout events in order with other fly
			// events.
			server.clientServer.BroadcastEvent(Channel.reliableSequenced);
			server.flies.Remove(flyId);
			if (spawnPoint != null)
			{
				// Frees a slot at the spawn point.
				spawnPoint.count--;
			}
			gameObject.SetActive(false);
			// The fly is deactivated and returned to the pool for reuse, not destroyed.
			server.flyPool.Add(this);
		}

	}

}
