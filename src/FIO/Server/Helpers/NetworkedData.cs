using Sybelor.Internals;
namespace FIO.Server.Helpers {
	/// <summary>
	/// Each subclass must write and read fields in the same order and use the same tags on both
	/// sides, or the shared stream misaligns.
	/// </summary>
	public abstract class NetworkedData {
		//Sends data as if it was newly instantiated, containing all initial data.
		public abstract void WriteInitial(Writer writer);
		//Sends data that was changed since last WriteUpdate call, also inherits all updates.
		public abstract bool WriteUpdate(Writer writer);
		//Reads data as if it was freshly instantiated.
		public abstract void ReadInitial(Reader reader);
		//Applies incomming updates.
		public abstract void ReadUpdate(Reader reader);
		//Resets data to 0.
		public abstract void Reset();
		//Inherits all updates
		public abstract void InheritUpdates();
		//Returns true if an update is required.
		public abstract bool UpdateRequired();
	}
}
