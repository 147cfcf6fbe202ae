/*
 * Obtains an ISatelliteManager from ATLoaderServices on the first read of SatelliteManager and
 * caches it in a static field, locking so that concurrent callers never start lookups at the same
 * time.
 */
using System;
using CALBEREL.Atlas.Satellite;
using CALBEREL.Atlas.Loader;

namespace CALBEREL.Atlas.Telephony
{
	public static class SatelliteHelper
	{
		static SatelliteHelper()
		{
			s_satelliteManagerLock = new Object();
		}

		public static ISatelliteManager SatelliteManager
		{
			get
			{
				lock (s_satelliteManagerLock)
				{
					if (s_satelliteManager == null)
					{
						// If GetObject returns null or an object that does not implement
						// ISatelliteManager, the "as" cast leaves the field null, so the next read
						// tries again.
						s_satelliteManager = ATLoaderServices.GetObject("SatelliteManagement", "SatelliteManagementManager") as ISatelliteManager;
					}
				}

				return s_satelliteManager;
			}
		}

		private static ISatelliteManager s_satelliteManager = null;
		private static Object s_satelliteManagerLock;
	}
}
