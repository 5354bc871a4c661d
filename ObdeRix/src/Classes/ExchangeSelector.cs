/*
 * Resolves an exchange identifier to the base URL of its service, choosing among live, local and
 * Dubai hosts from two flags.
 */
using System;

namespace ObdeRix.Classes
{
    public class ExchangeSelector
    {
        static readonly string obderix_dubai = "http://dubai-a.service.example/theService";
        static readonly string obderix_live = "http://live-a.service.example/theService";
        static readonly string obderix_local = "http://localhost:64101";

        static readonly string lc_dubai = "http://dubai-b.service.example/service";
        /// <summary>
        /// Unlike the other addresses this field is public and writable, so other code can change
        /// the live address used for this exchange.
        /// </summary>
        public static string lc_live = "http://live-b.service.example/service";
        static readonly string lc_local = "http://live-b.service.example/stage";

        static readonly string prinebex_live = "http://live-c.service.example/service";
        static readonly string prinebex_local = "http://localhost:65101";
        
        /// <summary>
        /// The id is lower-cased first, so "LC" and "lc" both match, and a null id throws. For the
        /// first two exchanges IsDubai overrides IsDebug, e.g. ("LC", true, true) returns lc_dubai,
        /// while the third ignores IsDubai. An unmatched id returns an empty string.
        /// </summary>
        public static string GetExchangeUrl(string exchangeId, bool IsDebug, bool IsDubai)
        {
            string url = "";

            exchangeId = exchangeId.ToLower();

            switch (exchangeId)
            {
                case "1":
                case "bp":
                case "obderix":
                    url = IsDebug ? obderix_local : obderix_live;
                    if (IsDubai == true){ url = obderix_dubai; };
                    break;

                case "2":
                case "lc":
                   url = IsDebug ? lc_local : lc_live;
                    if (IsDubai == true) { url = lc_dubai; };
                    break;

                case "3":
                case "mb":
                case "prinebex":
                   url = IsDebug ? prinebex_local : prinebex_live;
                    break;
            }

            return url;
        }
    }
}
