/*
 * Holds one named configuration check: a predicate plus a message for passing and one for failing.
 * IsPassing runs the predicate on first read and caches the result, so later reads never run it
 * again; Text picks its message from that cached result.
 */
using System;

namespace AlohaSatelliteListener
{
    class ConfigCheck
    {
        private string name;
        /// <summary>
        /// Null means the predicate has not run yet.
        /// </summary>
        private bool? isPassing = null;
        private Func<bool> predicate;
        private string passText;
        private string failText;

        internal ConfigCheck(string name, Func<bool> predicate, string passText,string failText)
        {
            this.name = name;
            this.predicate = predicate;
            this.passText = passText;
            this.failText = failText;
        }

        internal string Name
        {
            get
            {
                return name;
            }
        }

        internal bool IsPassing
        {
            get
            {
                if (!isPassing.HasValue)
                {
                    isPassing = predicate();
                }
                return isPassing.Value;
            }
        }

        internal string Text
        {
            get
            {
                if (!IsPassing)
                {
                    return failText;
                }
                return passText;
            }
        }

    }
}
