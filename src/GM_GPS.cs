using System;
using System.Linq;
using GlobalMapper;
using GlobalMapper.Types;

namespace GlobalMapper
{
    namespace GPS
    {
        /// <summary>
        /// GPS_NUM_FORMAT_TYPES is a sentinel and not a format. Within each entry, the repeated
        /// comment openers all fall inside one comment.
        /// </summary>
        public enum GM_gps_format_t8 : byte
        {
            GPS_FORMAT_AUTODETECT = 0,		/*!< Used to force the GM_gps_connect() function to try to automatically detect the GPS language the device
            /*!< is using. */
            GPS_FORMAT_NMEA,			/*!< Used to force the GM_gps_connect() function to attempt to communicate with the GPS device
            /*!< using the NMEA protocol.  NMEA is the industry "standard" protocol for GPS output. */
            GPS_FORMAT_GARMIN,			/*!< Used to force the GM_gps_connect() function to attempt to communicate with the GPS device
            /*!< using Garmin's propriety language. */

            GPS_NUM_FORMAT_TYPES		/*!< Sentinel value used to know the number of valid enumeration values. */
        };

        public enum GM_gps_nmea_flags_t32 : uint
        {
            /// <summary>
            /// The nested comment openers keep this in one block comment, so the enum has a single
            /// member.
            /// </summary>
            GPS_NMEA_REALTIME_PLAYBACK = 0x01	/* if set, then a NMEA .TXT file will be played back in real time, using the timestamps from the lines in the file,
                                                /*   to wait the appropriate length of time before delivering the next GPS point.  This makes it easier to test
                                                /*   tracking GPS positions.  If this flag is not set, then the lines will be delivered as quickly as possible. */
        }

        public enum GM_gps_fix_t8 : byte
        {
            GPS_FIX_NO_SOLN	= 0,	/*!< The last attempt at computing a GPS position from the signal received by the GPS device 
            /*!< has failed.  Usually the device has not received a strong enough signal from enough satellites
            /*!< to compute a position. */
            GPS_FIX_2D = 1,		/*!< The last attempt to compute a position returned a 2D position (i.e. latitude and longitude not height).
            /*!< At least 3 satellites' signals need to be received for a 2D position to be computed. */
            GPS_FIX_3D = 2,		/*!< The last attempt to compute a position returned a 3D position (i.e. latitude and longitude and height).
            /*!< At least 4 satellites' signals need to be received for a 3D position to be computed. */
            GPS_FIX_2D_DIFF = 3,	/*!< The last attempt to compute a 2D position in differential mode (using the difference in positions between the GPS device and
            /*!<  a base station which is acting as a stationary GPS receiver to cancel some of the common errors in position computation). */
            GPS_FIX_3D_DIFF = 4,	/*!< The last attempt to compute a 3D position in differential mode. */

            /// <summary>
            /// The sentinel value here is 5.
            /// </summary>
            GPS_NUM_FIX_TYPES		/*!< Sentinel value used to know the number of valid enumeration values. */
        };

        public enum GM_gps_event_t32 : UInt32
        {
            GPS_EVENT_NEW_POS = 0,	/*!< Indicates that a new GPS point has been computed (i.e. the eventData argument holds information about the position of the GPS device). */
            GPS_EVENT_STATE_CHANGED,	/*!< Indicates that the GPS device has transitioned from being connected to disconnected or vice versa. */
            GPS_EVENT_END_OF_FILE,

            GPS_NUM_EVENTS		/*!< Sentinel value used to know the number of valid enumeration values. */
        };

        /// <summary>
        /// Native form of the GPS callback. aEventData is a raw pointer, whose meaning depends on
        /// aEvent.
        /// </summary>
        internal delegate void UM_GPSCallbackFunc(GM_gps_event_t32 aEvent, IntPtr aEventData
        );

        /// <summary>
        /// Managed form of the GPS callback. The point is nullable, so events that carry no
        /// position can pass null.
        /// </summary>
        public delegate void GM_GPSCallbackFunc(GM_gps_event_t32 aEvent, GM_Point_t? aEventData);
    };
}
