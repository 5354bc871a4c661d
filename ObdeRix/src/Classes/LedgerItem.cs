/*
 * Holds one ledger entry and derives display strings from its WonLost, balance and SetteldDate
 * values on every read, so setters on the derived properties only write backing fields that the
 * getters overwrite. Amounts display as whole numbers, and each amount has a matching Green or Red
 * color property.
 */
using System;

namespace ObdeRix.Classes
{
    public class LedgerItem
    {
        string wonlostvalue;
        string stledateget;
        string balancecon;
        string txtclor;
        string blncconcolor;

        public int ExchangeId { get; set; }
        public string MarketId { get; set; }
        public string Naration { get; set; }
        public string SetteldDate { get; set; }
        public decimal WonLost { get; set; }
        public decimal balance { get; set; }

        public string blnctxtcolor
        {
            get
            {
                // The sign test uses the rounded value, so a balance of -0.4 rounds to 0 and
                // counts as Green. Zero and positive balances are Green, and anything that rounds
                // below zero is Red.
                blncconcolor = balance.ToString("N0");
                if (Convert.ToDecimal(blncconcolor) >= 0)
                {
                    blncconcolor = "Green";
                }
                else
                {
                    blncconcolor = "Red";
                }
                return blncconcolor;
            }
            set
            {
                blncconcolor = value;
            }

        }

        public string blnccon
        {
            get
            {
                // N0 gives a whole number with culture group separators, e.g. 1500.7 becomes
                // "1,501" under an English culture.
                balancecon = balance.ToString("N0");
                return balancecon;
            }
            set
            {
                balancecon = value;
            }
        }

        public string txtclr
        {
            get
            {
                // Same rule as the balance color: a WonLost of -0.6 rounds to -1 and shows Red,
                // while -0.4 rounds to 0 and shows Green.
                txtclor = WonLost.ToString("N0");
                if (Convert.ToDecimal(txtclor) >= 0)
                {
                    txtclor = "Green";
                }
                else
                {
                    txtclor = "Red";
                }
                return txtclor;
            }
            set
            {
                txtclor = value;
            }
        }

        public string WonLostt
        {
            get
            {
                wonlostvalue = WonLost.ToString("N0");
                return wonlostvalue;
            }
            set
            {
                wonlostvalue = value;
            }
        }

        public string settledatetoview
        {
            get
            {
                // A null or empty date is replaced by a fixed placeholder, so the view always has
                // text to show.
                if (!string.IsNullOrEmpty(SetteldDate))
                {
                    stledateget = SetteldDate;
                }
                else
                {
                    stledateget = "000 00 0000 0:00PM";
                }
                return stledateget;
            }
            set
            {
                stledateget = value;
            }
        }
    }
}
