/*
 * Maps two-letter country codes to display names, returning "(unknown)" for any code not in the
 * table. The table is a static dictionary filled once by the static constructor before GetName
 * first runs, and nothing here changes it afterwards.
 */
using System.Collections.Generic;

namespace LogViewLib
{
    /// <summary>
    /// ISO 3166-1 Alpha-2 Country Codes
    /// </summary>
    public static class CountryNames
    {

        /// <summary>
        /// Keys are uppercase two-letter codes with the default string comparer, so lookups are
        /// ordinal and case-sensitive: "US" gives "United States", while "us" gives "(unknown)".
        /// </summary>
        private static Dictionary<string, string> names;

        /// <summary>
        /// Uses a ContainsKey check followed by an indexer read, so a hit costs two lookups. A null
        /// isoCode makes Dictionary.ContainsKey throw ArgumentNullException instead of returning
        /// "(unknown)".
        /// </summary>
        public static string GetName(string isoCode)
        {
            if (names.ContainsKey(isoCode))
            {
                return names[isoCode];
            }
            else
            {
                // The fallback is display text, not a code, so a caller can only tell a miss from
                // a real name by comparing against this exact string.
                return "(unknown)";
            }
        }

        /// <summary>
        /// Runs once, on first access to the class. Dictionary.Add throws ArgumentException on a
        /// repeated key, so adding a code that is already listed makes the type initializer fail,
        /// and every later call to GetName then throws TypeInitializationException.
        /// </summary>
        static CountryNames()
        {
            names = new Dictionary<string, string>() ;
            // Entries follow the alphabetical order of the English name, not of the code. Order
            // has no effect on lookup, so a new entry can go anywhere as long as its code is not
            // already present.
            names.Add("AF", "Afghanistan");
            // Several names hold non-ASCII letters, such as this one and the entries for Côte
            // d'Ivoire, Curaçao, Réunion and Saint Barthélemy. Any file or display that shows them
            // must use an encoding that carries these characters.
            names.Add("AX", "Åland Islands");
            names.Add("AL", "Albania");
            names.Add("DZ", "Algeria");
            names.Add("AS", "American Samoa");
            names.Add("AD", "Andorra");
            names.Add("AO", "Angola");
            names.Add("AI", "Anguilla");
            names.Add("AQ", "Antarctica");
            names.Add("AG", "Antigua and Barbuda");
            names.Add("AR", "Argentina");
            names.Add("AM", "Armenia");
            names.Add("AW", "Aruba");
            names.Add("AU", "Australia");
            names.Add("AT", "Austria");
            names.Add("AZ", "Azerbaijan");
            names.Add("BS", "Bahamas");
            names.Add("BH", "Bahrain");
            names.Add("BD", "Bangladesh");
            names.Add("BB", "Barbados");
            names.Add("BY", "Belarus");
            names.Add("BE", "Belgium");
            names.Add("BZ", "Belize");
            names.Add("BJ", "Benin");
            names.Add("BM", "Bermuda");
            names.Add("BT", "Bhutan");
            // Some names put a qualifier after a comma. Output that writes names into
            // comma-separated text has to quote them, or each of these names splits into two
            // fields.
            names.Add("BO", "Bolivia, Plurinational State of");
            names.Add("BQ", "Bonaire, Sint Eustatius and Saba");
            names.Add("BA", "Bosnia and Herzegovina");
            names.Add("BW", "Botswana");
            names.Add("BV", "Bouvet Island");
            names.Add("BR", "Brazil");
            names.Add("IO", "British Indian Ocean Territory");
            names.Add("BN", "Brunei Darussalam");
            names.Add("BG", "Bulgaria");
            names.Add("BF", "Burkina Faso");
            names.Add("BI", "Burundi");
            names.Add("KH", "Cambodia");
            names.Add("CM", "Cameroon");
            names.Add("CA", "Canada");
            names.Add("CV", "Cape Verde");
            names.Add("KY", "Cayman Islands");
            names.Add("CF", "Central African Republic");
            names.Add("TD", "Chad");
            names.Add("CL", "Chile");
            names.Add("CN", "China");
            names.Add("CX", "Christmas Island");
            names.Add("CC", "Cocos (Keeling) Islands");
            names.Add("CO", "Colombia");
            names.Add("KM", "Comoros");
            names.Add("CG", "Congo");
            names.Add("CD", "Congo, the Democratic Republic of the");
            names.Add("CK", "Cook Islands");
            names.Add("CR", "Costa Rica");
            names.Add("CI", "Côte d'Ivoire");
            names.Add("HR", "Croatia");
            names.Add("CU", "Cuba");
            names.Add("CW", "Curaçao");
            names.Add("CY", "Cyprus");
            names.Add("CZ", "Czech Republic");
            names.Add("DK", "Denmark");
            names.Add("DJ", "Djibouti");
            names.Add("DM", "Dominica");
            names.Add("DO", "Dominican Republic");
            names.Add("EC", "Ecuador");
            names.Add("EG", "Egypt");
            names.Add("SV", "El Salvador");
            names.Add("GQ", "Equatorial Guinea");
            names.Add("ER", "Eritrea");
            names.Add("EE", "Estonia");
            names.Add("ET", "Ethiopia");
            names.Add("FK", "Falkland Islands (Malvinas)");
            names.Add("FO", "Faroe Islands");
            names.Add("FJ", "Fiji");
            names.Add("FI", "Finland");
            names.Add("FR", "France");
            names.Add("GF", "French Guiana");
            names.Add("PF", "French Polynesia");
            names.Add("TF", "French Southern Territories");
            names.Add("GA", "Gabon");
            names.Add("GM", "Gambia");
            names.Add("GE", "Georgia");
            names.Add("DE", "Germany");
            names.Add("GH", "Ghana");
            names.Add("GI", "Gibraltar");
            names.Add("GR", "Greece");
            names.Add("GL", "Greenland");
            names.Add("GD", "Grenada");
            names.Add("GP", "Guadeloupe");
            names.Add("GU", "Guam");
            names.Add("GT", "Guatemala");
            names.Add("GG", "Guernsey");
            names.Add("GN", "Guinea");
            names.Add("GW", "Guinea-Bissau");
            names.Add("GY", "Guyana");
            names.Add("HT", "Haiti");
            names.Add("HM", "Heard Island and McDonald Islands");
            names.Add("VA", "Holy See (Vatican City State)");
            names.Add("HN", "Honduras");
            names.Add("HK", "Hong Kong");
            names.Add("HU", "Hungary");
            names.Add("IS", "Iceland");
            names.Add("IN", "India");
            names.Add("ID", "Indonesia");
            names.Add("IR", "Iran, Islamic Republic of");
            names.Add("IQ", "Iraq");
            names.Add("IE", "Ireland");
            names.Add("IM", "Isle of Man");
            names.Add("IL", "Israel");
            names.Add("IT", "Italy");
            names.Add("JM", "Jamaica");
            names.Add("JP", "Japan");
            names.Add("JE", "Jersey");
            names.Add("JO", "Jordan");
            names.Add("KZ", "Kazakhstan");
            names.Add("KE", "Kenya");
            names.Add("KI", "Kiribati");
            // The two Korea entries differ only after the comma, so code that cuts names at the
            // first comma would merge them into one.
            names.Add("KP", "Korea, Democratic People's Republic of");
            names.Add("KR", "Korea, Republic of");
            names.Add("KW", "Kuwait");
            names.Add("KG", "Kyrgyzstan");
            names.Add("LA", "Lao People's Democratic Republic");
            names.Add("LV", "Latvia");
            names.Add("LB", "Lebanon");
            names.Add("LS", "Lesotho");
            names.Add("LR", "Liberia");
            names.Add("LY", "Libya");
            names.Add("LI", "Liechtenstein");
            names.Add("LT", "Lithuania");
            names.Add("LU", "Luxembourg");
            names.Add("MO", "Macao");
            names.Add("MK", "Macedonia, the Former Yugoslav Republic of");
            names.Add("MG", "Madagascar");
            names.Add("MW", "Malawi");
            names.Add("MY", "Malaysia");
            names.Add("MV", "Maldives");
            names.Add("ML", "Mali");
            names.Add("MT", "Malta");
            names.Add("MH", "Marshall Islands");
            names.Add("MQ", "Martinique");
            names.Add("MR", "Mauritania");
            names.Add("MU", "Mauritius");
            names.Add("YT", "Mayotte");
            names.Add("MX", "Mexico");
            names.Add("FM", "Micronesia, Federated States of");
            names.Add("MD", "Moldova, Republic of");
            names.Add("MC", "Monaco");
            names.Add("MN", "Mongolia");
            names.Add("ME", "Montenegro");
            names.Add("MS", "Montserrat");
            names.Add("MA", "Morocco");
            names.Add("MZ", "Mozambique");
            names.Add("MM", "Myanmar");
            names.Add("NA", "Namibia");
            names.Add("NR", "Nauru");
            names.Add("NP", "Nepal");
            names.Add("NL", "Netherlands");
            names.Add("NC", "New Caledonia");
            names.Add("NZ", "New Zealand");
            names.Add("NI", "Nicaragua");
            names.Add("NE", "Niger");
            names.Add("NG", "Nigeria");
            names.Add("NU", "Niue");
            names.Add("NF", "Norfolk Island");
            names.Add("MP", "Northern Mariana Islands");
            names.Add("NO", "Norway");
            names.Add("OM", "Oman");
            names.Add("PK", "Pakistan");
            names.Add("PW", "Palau");
            names.Add("PS", "Palestine, State of");
            names.Add("PA", "Panama");
            names.Add("PG", "Papua New Guinea");
            names.Add("PY", "Paraguay");
            names.Add("PE", "Peru");
            names.Add("PH", "Philippines");
            names.Add("PN", "Pitcairn");
            names.Add("PL", "Poland");
            names.Add("PT", "Portugal");
            names.Add("PR", "Puerto Rico");
            names.Add("QA", "Qatar");
            names.Add("RE", "Réunion");
            names.Add("RO", "Romania");
            names.Add("RU", "Russian Federation");
            names.Add("RW", "Rwanda");
            names.Add("BL", "Saint Barthélemy");
            names.Add("SH", "Saint Helena, Ascension and Tristan da Cunha");
            names.Add("KN", "Saint Kitts and Nevis");
            names.Add("LC", "Saint Lucia");
            names.Add("MF", "Saint Martin (French part)");
            names.Add("PM", "Saint Pierre and Miquelon");
            names.Add("VC", "Saint Vincent and the Grenadines");
            names.Add("WS", "Samoa");
            names.Add("SM", "San Marino");
            names.Add("ST", "Sao Tome and Principe");
            names.Add("SA", "Saudi Arabia");
            names.Add("SN", "Senegal");
            names.Add("RS", "Serbia");
            names.Add("SC", "Seychelles");
            names.Add("SL", "Sierra Leone");
            names.Add("SG", "Singapore");
            names.Add("SX", "Sint Maarten (Dutch part)");
            names.Add("SK", "Slovakia");
            names.Add("SI", "Slovenia");
            names.Add("SB", "Solomon Islands");
            names.Add("SO", "Somalia");
            names.Add("ZA", "South Africa");
            names.Add("GS", "South Georgia and the South Sandwich Islands");
            names.Add("SS", "South Sudan");
            names.Add("ES", "Spain");
            names.Add("LK", "Sri Lanka");
            names.Add("SD", "Sudan");
            names.Add("SR", "Suriname");
            names.Add("SJ", "Svalbard and Jan Mayen");
            names.Add("SZ", "Swaziland");
            names.Add("SE", "Sweden");
            names.Add("CH", "Switzerland");
            names.Add("SY", "Syrian Arab Republic");
            names.Add("TW", "Taiwan, Province of China");
            names.Add("TJ", "Tajikistan");
            names.Add("TZ", "Tanzania, United Republic of");
            names.Add("TH", "Thailand");
            names.Add("TL", "Timor-Leste");
            names.Add("TG", "Togo");
            names.Add("TK", "Tokelau");
            names.Add("TO", "Tonga");
            names.Add("TT", "Trinidad and Tobago");
            names.Add("TN", "Tunisia");
            names.Add("TR", "Turkey");
            names.Add("TM", "Turkmenistan");
            names.Add("TC", "Turks and Caicos Islands");
            names.Add("TV", "Tuvalu");
            names.Add("UG", "Uganda");
            names.Add("UA", "Ukraine");
            names.Add("AE", "United Arab Emirates");
            names.Add("GB", "United Kingdom");
            names.Add("US", "United States");
            names.Add("UM", "United States Minor Outlying Islands");
            names.Add("UY", "Uruguay");
            names.Add("UZ", "Uzbekistan");
            names.Add("VU", "Vanuatu");
            names.Add("VE", "Venezuela, Bolivarian Republic of");
            names.Add("VN", "Viet Nam");
            names.Add("VG", "Virgin Islands, British");
            names.Add("VI", "Virgin Islands, U.S.");
            names.Add("WF", "Wallis and Futuna");
            names.Add("EH", "Western Sahara");
            names.Add("YE", "Yemen");
            names.Add("ZM", "Zambia");
            names.Add("ZW", "Zimbabwe");
            // Added after the alphabetical list; its place makes no difference to lookups.
            names.Add("XK", "Kosovo");

            // Lookups for ZZ return "Private", so callers that group results by name see it as one
            // more entry next to the countries.
            names.Add("ZZ", "Private");

        }
    }

}
