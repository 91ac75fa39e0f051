/*
 * Holds one IP-based location record as public fields: address, continent and country codes and
 * name, region, city, postal code, coordinates and two integer codes.
 */
using System;
using UnityEngine;

namespace FIO.Commons.Helpers
{
    [Serializable]
    public class GeoData
    {
        public string ip;
        public string continent_code;
        public string country_code;
        public string country_code3;
        public string country_name;
        public string region;
        public string city;
        public string postal_code;
        public double latitude;
        public double longitude;
        public int dma_code;
        public int area_code;
    }
}
