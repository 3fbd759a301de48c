/*
 * Describes a flag by request criteria such as URL, query string, method, parameter, referer and
 * status, together with display and total options. Url and QueryString are properties whose
 * setters parse the text. A value starting with "regex:" in any letter case is compiled into a
 * Regex, any other value is split on '|' into literal segments, and null clears both forms. The
 * compiled and split fields are excluded from XML serialization, so the Url and QueryString text
 * is what an XML round trip carries, and the setters rebuild those fields when it is read back.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace LogViewLib
    {
    [Serializable]
    public class FlagDefinition
        {
        #region Define Attributes

        public string Name;
        public string Description;
        /// <summary>
        /// Literal alternatives split from Url on '|'. The array is empty when Url is null or a
        /// regex.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public string[] UrlSegments;
        [ NonSerialized ]
        [ XmlIgnore ]
        public string UrlRegexPattern;
        [ NonSerialized ]
        [ XmlIgnore ]
        public Regex UrlRegex;
        /// <summary>
        /// True if either the Url or the QueryString pattern failed to compile. Each setter first
        /// recomputes it from the other property's state and then handles its own value.
        /// </summary>
        [ NonSerialized ]
        [ XmlIgnore ]
        public bool RegexError;

        [NonSerialized]
        [XmlIgnore]
        public string[] QueryStringSegments;
        [NonSerialized]
        [XmlIgnore]
        public string QueryStringRegexPattern;
        [NonSerialized]
        [XmlIgnore]
        public Regex QueryStringRegex;

        public string Method;

        public string ParameterName;
        public string ParameterValue;
        public string Referer;
        public string Status;
        public bool Script;

        public bool Display;
        public string DisplayCode;
        public bool DisplayReferer;
        public bool DoNotSave;
        public bool ComputeHitTotal;
        public bool ComputeSessionTotal;

        public bool IndentifiesPage;

        #endregion

        #region Methods

        /// <summary>
        /// Setting Url and QueryString to null through their setters leaves the segment arrays
        /// empty rather than null, and the getters rely on that when they read Length.
        /// </summary>
        public FlagDefinition()
            {
            Url = null;
            Method = null;
            QueryString = null;
            ParameterName = null;
            ParameterValue = null;
            Referer = null;
            Status = null;
            Script = false;
            }

        /// <summary>
        /// Returns the text form: "regex:" plus the pattern, null when there are no segments, or
        /// the segments joined by '|', so setting "a|b" gives back "a|b".
        /// </summary>
        public string Url
            {
            get
                {
                if ( UrlRegexPattern != null )
                    return "regex:" + UrlRegexPattern;

                if ( UrlSegments.Length == 0 )
                    return null;

                return String.Join( "|", UrlSegments );
                }
            set
                {
                // A pattern of the other property that failed to compile stays an error.
                RegexError = QueryStringRegexPattern != null && QueryStringRegex == null;
                if ( value == null )
                    {
                    UrlSegments = new string[ 0 ];
                    UrlRegex = null;
                    UrlRegexPattern = null;
                    return;
                    }

                // Check if value is regular expression
                if ( value.ToLower().StartsWith( "regex:" ) )
                    {
                    UrlSegments = new string[ 0 ];
                    UrlRegexPattern = value.Substring( 6 );
                    // Any exception while compiling leaves UrlRegex null and sets RegexError. The
                    // pattern text stays in UrlRegexPattern, so the getter still returns it.
                    try
                        {
                        UrlRegex = new Regex( UrlRegexPattern, RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled | RegexOptions.Singleline );
                        }
                    catch
                        {
                        UrlRegex = null;
                        RegexError = true;
                        }
                    }
                else
                    {
                    // Split keeps empty pieces: "a||b" yields three segments, the middle one
                    // empty.
                    UrlSegments = value.Split( '|' );
                    UrlRegex = null;
                    UrlRegexPattern = null;
                    }
                }
            }

        public string QueryString
            {
            get
                {
                if (QueryStringRegexPattern != null)
                    return "regex:" + QueryStringRegexPattern;

                if (QueryStringSegments.Length == 0)
                    return null;

                return String.Join("|", QueryStringSegments);
                }
            set
                {
                // As in the Url setter, a failed Url pattern keeps RegexError true while this
                // value is processed.
                RegexError = UrlRegexPattern != null && UrlRegex == null;
                if (value == null)
                    {
                    QueryStringSegments = new string[0];
                    QueryStringRegex = null;
                    QueryStringRegexPattern = null;
                    return;
                    }

                // Check if value is regular expression
                if (value.ToLower().StartsWith("regex:"))
                    {
                    QueryStringSegments = new string[0];
                    QueryStringRegexPattern = value.Substring(6);
                    try
                        {
                        QueryStringRegex = new Regex(QueryStringRegexPattern, RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled | RegexOptions.Singleline);
                        }
                    catch
                        {
                        QueryStringRegex = null;
                        RegexError = true;
                        }
                    }
                else
                    {
                    QueryStringSegments = value.Split('|');
                    QueryStringRegex = null;
                    QueryStringRegexPattern = null;
                    }
                }
            }
        #endregion
        }
    }
