/*
 * Pairs a latitude and a longitude as two public doubles set by the constructor.
 */
using UnityEngine;

namespace FIO.Commons.Helpers
{
	public class LatLong
	{
		public double Lat;
		public double Long;
		
		public LatLong(double Lat, double Long)
		{
			this.Lat = Lat;
			this.Long = Long;
		}
	}
}
