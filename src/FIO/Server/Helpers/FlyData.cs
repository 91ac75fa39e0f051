/*
 * Holds one fly's networked state (target frog id and start position) and serializes it either in
 * full or as a delta. Each field has a shadow copy holding the last value sent or received.
 * WriteUpdate writes only the fields that differ from their shadow, each tagged by a key byte and
 * the whole run ended with 0xFF, and ReadUpdate reads the same tagged stream back.
 */
using System;
using Sybelor.Internals;
using UnityEngine;
using FIO.Server.Enums;
namespace FIO.Server.Helpers {
	[Serializable]
	public class FlyData : NetworkedData {
		public int targetFrogId;
		public float startPosX;
		public float startPosY;
		int oldTargetFrogId;
		float oldStartPosX;
		float oldStartPosY;
		/// <summary>
		/// Floats count as changed only past 0.05: going from 1.00 to 1.04 sends nothing and keeps
		/// the shadow at 1.00, so a later 1.07 (diff 0.07) is sent.
		/// </summary>
		bool floatDiff(float a, float b) { return Mathf.Abs(a-b) > 0.05f; }

		public override void InheritUpdates() {
			oldTargetFrogId = targetFrogId;
			oldStartPosX = startPosX;
			oldStartPosY = startPosY;
		}
		public override void ReadInitial(Reader reader) {
			targetFrogId = reader.ReadInt();
			startPosX = reader.ReadFloat();
			startPosY = reader.ReadFloat();
			// Syncing the shadows here keeps freshly read values from being reported as changes.
			InheritUpdates();
		}
		public override void ReadUpdate(Reader reader) {
			while(true) {
				byte index = reader.ReadByte();
				if(index == 0xFF) break;
				switch(index) {
					case FlyDataKeys.targetFrogId:
						targetFrogId = reader.ReadInt();
						break;
					case FlyDataKeys.startPosX:
						startPosX = reader.ReadFloat();
						break;
					case FlyDataKeys.startPosY:
						startPosY = reader.ReadFloat();
						break;
				}
			}
			InheritUpdates();
		}
		public override void Reset() {
			targetFrogId = 0;
			startPosX = 0;
			startPosY = 0;
			oldTargetFrogId = 0;
			oldStartPosX = 0;
			oldStartPosY = 0;
		}
		public override void WriteInitial (Writer writer) {
			writer.WriteInt(targetFrogId);
			writer.WriteFloat(startPosX);
			writer.WriteFloat(startPosY);
		}
		public override bool WriteUpdate(Writer writer) {
			bool forSend = false;
			if(targetFrogId != oldTargetFrogId) {
				forSend = true;
				writer.WriteByte(FlyDataKeys.targetFrogId);
				writer.WriteInt(targetFrogId);
				oldTargetFrogId = targetFrogId;
			}
			if(floatDiff(startPosX, oldStartPosX)) {
				forSend = true;
				writer.WriteByte(FlyDataKeys.startPosX);
				writer.WriteFloat(startPosX);
				oldStartPosX = startPosX;
			}
			if(floatDiff(startPosY, oldStartPosY)) {
				forSend = true;
				writer.WriteByte(FlyDataKeys.startPosY);
				writer.WriteFloat(startPosY);
				oldStartPosY = startPosY;
			}
			writer.WriteByte(0xFF);
			return forSend;
		}
		public override bool UpdateRequired() {
			return targetFrogId != oldTargetFrogId || floatDiff(startPosX, oldStartPosX) || floatDiff(startPosY, oldStartPosY);
		}
	}
}
