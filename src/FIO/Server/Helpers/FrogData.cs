/*
 * Carries one frog's networked state and serializes it in full or as a tagged delta, following the
 * same pattern as the fly data. Identity and setup fields (playerId, name, assetName, autoRotate
 * and the current position) travel only in the initial form. The remaining fields have shadow
 * copies: WriteUpdate emits a key byte plus value for each one that differs and ends with 0xFF,
 * while ReadUpdate consumes that stream and then resyncs the shadows.
 */
using Sybelor.Internals;
using UnityEngine;
using FIO.Server.Enums;
namespace FIO.Server.Helpers {
	public class FrogData : NetworkedData {
		public int playerId;
		public int networkId;
		public string name;
		public byte assetName; 
		public byte collectionState;
		public float collectionPosX;
		public float collectionPosY;
		public int flies;
		public float jumpPosX;
		public float jumpPosY;
		public short rotY;

        /// <summary>
        /// These three follow the other fields in the initial layout only; no update key exists for
        /// them, so changes after spawn are never sent by WriteUpdate.
        /// </summary>
        public bool autoRotate;
        public float currentPosX;
        public float currentPosY;

		//update
		int oldnetworkId;
		/// <summary>
		/// Shadow values hold the last state sent or received; UpdateRequired and WriteUpdate
		/// compare against them.
		/// </summary>
		byte oldcollectionState;
		float oldcollectionPosX;
		float oldcollectionPosY;
		int oldflies;
		float oldjumpPosX;
		float oldjumpPosY;
		short oldrotY;

		/// <summary>
		/// Field order must match WriteInitial exactly, since this stream has no tags: playerId,
		/// networkId, name, assetName, collectionState, two collection floats, flies, two jump
		/// floats, rotY, autoRotate, two current-position floats.
		/// </summary>
		public override void ReadInitial(Reader reader) {
			playerId = reader.ReadInt();
			networkId = reader.ReadInt();
			name = reader.ReadString();
			assetName = reader.ReadByte();
			collectionState = reader.ReadByte();
			collectionPosX = reader.ReadFloat();
			collectionPosY = reader.ReadFloat();
			flies = reader.ReadInt();
			jumpPosX = reader.ReadFloat();
			jumpPosY = reader.ReadFloat();
			rotY = reader.ReadShort();
            autoRotate = reader.ReadBool();
            currentPosX = reader.ReadFloat();
            currentPosY = reader.ReadFloat();
			// Shadows are synced so the values just read are not sent back as changes.
			InheritUpdates();
		}
		public override void ReadUpdate(Reader reader) {
			while(true) {
				byte index = reader.ReadByte();
				// 0xFF marks the end of the delta written by WriteUpdate.
				if(index == 0xFF) break;
				switch(index) {
					case FrogDataKeys.networkId:
						networkId =reader.ReadInt();
						break;
					case FrogDataKeys.collectionState:
						collectionState = reader.ReadByte();
						break;
					case FrogDataKeys.collectionPosX:
						collectionPosX = reader.ReadFloat();
						break;
					case FrogDataKeys.collectionPosY:
						collectionPosY = reader.ReadFloat();
						break;
					case FrogDataKeys.flies:
						flies = reader.ReadInt();
						break;
					case FrogDataKeys.jumpPosX:
						jumpPosX = reader.ReadFloat();
						break;
					case FrogDataKeys.jumpPosY:
						jumpPosY = reader.ReadFloat();
						break;
					case FrogDataKeys.rotY:
						rotY = reader.ReadShort();
						break;
				}
			}
			InheritUpdates();
		}
		public override void WriteInitial(Writer writer) {
			writer.WriteInt(playerId);
			writer.WriteInt(networkId);
			writer.WriteString(name);
			writer.WriteByte(assetName);
			writer.WriteByte(collectionState);
			writer.WriteFloat(collectionPosX);
			writer.WriteFloat(collectionPosY);
			writer.WriteInt(flies);
			writer.WriteFloat(jumpPosX);
			writer.WriteFloat(jumpPosY);
			writer.WriteShort(rotY);
            writer.WriteBool(autoRotate);
            writer.WriteFloat(currentPosX);
            writer.WriteFloat(currentPosY);
		}
		/// <summary>
		/// Same 0.05 tolerance as the fly data: a jumpPosY change from 2.00 to 2.03 is not flagged,
		/// while 2.00 to 2.06 is.
		/// </summary>
		bool floatDiff(float a, float b) { return Mathf.Abs(a-b) > 0.05f; }
		/// <summary>
		/// Mirrors the checks in WriteUpdate, so it is true exactly when WriteUpdate would write at
		/// least one field.
		/// </summary>
		public override bool UpdateRequired() {
			return networkId != oldnetworkId
				|| collectionState != oldcollectionState
				|| floatDiff(collectionPosX, oldcollectionPosX)
				|| floatDiff(collectionPosY, oldcollectionPosY)
				|| flies != oldflies
				|| floatDiff(jumpPosX, oldjumpPosX)
				|| floatDiff(jumpPosY, oldjumpPosY)
				|| rotY != oldrotY;
		}
		/// <summary>
		/// Each written field also updates its shadow, so a second call with no new changes writes
		/// only the 0xFF terminator and returns false.
		/// </summary>
		public override bool WriteUpdate(Writer writer) {
			bool forSend = false;
			if(networkId != oldnetworkId) {
				forSend = true;
				writer.WriteByte(FrogDataKeys.networkId);
				writer.WriteInt(networkId);
				oldnetworkId = networkId;
			}
			if(collectionState != oldcollectionState) {
				forSend = true;
				writer.WriteByte(FrogDataKeys.collectionState);
				writer.WriteByte(collectionState);
				oldcollectionState = collectionState;
			}
			if(floatDiff(collectionPosX, oldcollectionPosX)) {
				forSend = true;
				writer.WriteByte(FrogDataKeys.collectionPosX);
				writer.WriteFloat(collectionPosX);
				oldcollectionPosX = collectionPosX;
			}
			if(floatDiff(collectionPosY, oldcollectionPosY)) {
				forSend = true;
				writer.WriteByte(FrogDataKeys.collectionPosY);
				writer.WriteFloat(collectionPosY);
				oldcollectionPosY = collectionPosY;
			}
			if(flies != oldflies) {
				forSend = true;
				writer.WriteByte(FrogDataKeys.flies);
				writer.WriteInt(flies);
				oldflies = flies;
			}
			if(floatDiff(jumpPosX, oldjumpPosX)) {
				forSend = true;
				writer.WriteByte(FrogDataKeys.jumpPosX);
				writer.WriteFloat(jumpPosX);
				oldjumpPosX = jumpPosX;
			}
			if(floatDiff(jumpPosY, oldjumpPosY)) {
				forSend = true;
				writer.WriteByte(FrogDataKeys.jumpPosY);
				writer.WriteFloat(jumpPosY);
				oldjumpPosY = jumpPosY;
			}
			if(rotY != oldrotY) {
				forSend = true;
				writer.WriteByte(FrogDataKeys.rotY);
				writer.WriteShort(rotY);
				oldrotY = rotY;
			}
			writer.WriteByte(0xFF);
			return forSend;
		}

		/// <summary>
		/// Clears both live and shadow values, with name set to an empty string rather than null.
		/// </summary>
		public override void Reset() {
			playerId = 0;
			networkId = 0;
			name = string.Empty;
			assetName = 0;
			collectionState = 0;
			collectionPosX = 0;
			collectionPosY = 0;
			flies = 0;
			jumpPosX = 0;
			jumpPosY = 0;
			rotY = 0;
            autoRotate = false;
            currentPosX = 0;
            currentPosY = 0;

			oldnetworkId = 0;
			oldcollectionState = 0;
			oldcollectionPosX = 0;
			oldcollectionPosY = 0;
			oldflies = 0;
			oldjumpPosX = 0;
			oldjumpPosY = 0;
			oldrotY = 0;
		}
		/// <summary>
		/// Copies current values into the shadows without writing anything, so pending changes are
		/// dropped rather than sent.
		/// </summary>
		public override void InheritUpdates() {
			oldnetworkId = networkId;
			oldcollectionState = collectionState;
			oldcollectionPosX = collectionPosX;
			oldcollectionPosY = collectionPosY;
			oldflies = flies;
			oldjumpPosX = jumpPosX;
			oldjumpPosY = jumpPosY;
			oldrotY = rotY;
		}
	}
}
