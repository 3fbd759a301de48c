/*
 * Serializable holder for a registrant's name, company and key text.
 */
using System;

namespace LogViewLib
{
    [Serializable]
    public class RegInfo
    {
        public string Name;
        public string Company;
        public string Key;
    }
}
