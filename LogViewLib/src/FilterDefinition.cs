/*
 * Holds the criteria of a session filter and decides whether one SessionInfo passes them. A plain
 * filter tests session fields directly: each criterion that is set can reject the session, and
 * criteria left at the Undefined sentinel or null are skipped. When Combination is set, Matches
 * ignores those criteria and instead calls Matches on lists of nested filters. All Range criteria
 * share OutsideRange as their bounds check, and only members marked DataMember take part in
 * data-contract serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LogViewLib
    {
    #region Data Definition

    [DataContract]
    public class FilterDefinition
        {
        #region Define Attributes

        /// <summary>
        /// Sentinel for an unset bound. Any IP bound or Range end equal to it is ignored by Matches
        /// and OutsideRange.
        /// </summary>
        public const int Undefined = 999999999;

        [DataMember]
        public string Name;
        [DataMember]
        public uint IPAddressFrom;
        [DataMember]
        public uint IPAddressTo;
        [DataMember]
        public string Useragent;
        [DataMember]
        public string HostHeader;
        [DataMember]
        public bool IncludeBots;
        [DataMember]
        public bool ExcludeBots;
        [DataMember]
        public string Referer;
        [DataMember]
        public string EntryScript;
        [DataMember]
        public string SessionCookie;
        [DataMember]
        public Range Hits;
        [DataMember]
        public Range Pages;
        [DataMember]
        public Range Async;
        [DataMember]
        public Range NoScript;
        [DataMember]
        public Range ClientErrors;
        [DataMember]
        public Range ServerErrors;
        [DataMember]
        public Range Duration;
        [DataMember]
        public Range PagesPerMinute;
        [DataMember]
        public Range AsyncPerMinute;
        [DataMember]
        public Range TimeTaken;

        /// <summary>
        /// Indexed in step with the session's Flags array, since Matches reads si.Flags[i] for each
        /// i here, so the session array must be at least this long.
        /// </summary>
        [DataMember]
        public Range[] Flags;
        [DataMember]
        public string[] FlagNames;

        /// <summary>
        /// A non-null entry at i requires the session's ID collection at i to exist and to hold a
        /// non-null value under that string key. Null entries are skipped.
        /// </summary>
        [DataMember]
        public string[] IDs;
        [DataMember]
        public string[] IDNames;

        /// <summary>
        /// Stored as the wanted path value plus one, so 0 means no constraint. For example, 3
        /// requires si.Paths[i] to be 2.
        /// </summary>
        [DataMember]
        public int[] Paths;
        [DataMember]
        public string[] PathNames;

        /// <summary>
        /// Null disables the country test. The entry "??" matches sessions whose Country is null.
        /// </summary>
        [DataMember]
        public string[] Countries;

        /// <summary>
        /// Indices into the networks array passed to Matches, not network objects. Indices at or
        /// past the end of that array are skipped.
        /// </summary>
        [DataMember]
        public int[] Networks;
        [DataMember]
        public bool IncludeNetworks;
        [DataMember]
        public bool ExcludeNetworks;

        /// <summary>
        /// When true, Matches uses only IncludeFilters and ExcludeFilters, which must then be
        /// non-null. These three fields have no DataMember, so data-contract serialization does not
        /// carry them.
        /// </summary>
        public bool Combination;
        public List<FilterDefinition> IncludeFilters;
        public List<FilterDefinition> ExcludeFilters;

        #endregion

        #region Methods

        /// <summary>
        /// Leaves every field at its type default. Unlike the other constructor, it neither opens
        /// the ranges with Undefined nor allocates Flags, IDs and Paths, and Matches reads the
        /// Length of all three.
        /// </summary>
        public FilterDefinition()
            {
            }

        /// <summary>
        /// Builds a filter with no active criterion. Every Range is open on both ends, the IP
        /// bounds are Undefined, and the flag, ID and path arrays are sized to the given counts,
        /// which must not exceed the session arrays Matches compares them with. IDs entries start
        /// null and Paths entries 0, both meaning unused.
        /// </summary>
        public FilterDefinition(int flagCount, int idCount, int pathCount)
            {
            IPAddressFrom = Undefined;
            IPAddressTo = Undefined;
            Useragent = null;
            HostHeader = null;
            Referer = null;
            EntryScript = null;
            Hits = new Range( Undefined, Undefined );
            Pages = new Range( Undefined, Undefined );
            Async = new Range( Undefined, Undefined );
            NoScript = new Range( Undefined, Undefined );
            ClientErrors = new Range( Undefined, Undefined );
            ServerErrors = new Range( Undefined, Undefined );
            Duration = new Range( Undefined, Undefined );
            PagesPerMinute = new Range(Undefined, Undefined);
            AsyncPerMinute = new Range(Undefined, Undefined);
            TimeTaken = new Range(Undefined, Undefined);

            Flags = new Range[ flagCount ];
            for ( int i = 0; i < Flags.Length; i++ )
                Flags[ i ] = new Range( Undefined, Undefined );

            IDs = new string[ idCount ];
            Paths = new int[ pathCount ];
            Countries = null;

            Networks = null;
            IncludeNetworks = false;
            ExcludeNetworks = false;
            }

        /// <summary>
        /// Data-contract deserialization runs no constructor, so these three ranges are opened
        /// before member values are read in. A stream that carries them overwrites these values;
        /// one without them leaves them unbounded.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
            {
            Async = new Range(Undefined, Undefined);
            AsyncPerMinute = new Range(Undefined, Undefined);
            TimeTaken = new Range(Undefined, Undefined);
            }

        public bool Matches( SessionInfo si, string[] knownBots, Network[] networks )
            {
            // Passes when there are no include filters or at least one of them matches, and no
            // exclude filter matches. Nested filters may themselves be combinations, evaluated
            // through the same recursion.
            if (Combination)
                {
                if (IncludeFilters.Count > 0)
                    {
                    bool result = false;

                    foreach (var f in IncludeFilters)
                        {
                        if (f.Matches(si, knownBots, networks))
                            {
                            result = true;
                            break;
                            }
                        }

                    if (!result)
                        return false;
                    }

                foreach (var f in ExcludeFilters)
                    {
                    if (f.Matches(si, knownBots, networks))
                        return false;
                    }

                return true;
                }
            else
                {
                // IP bounds are inclusive, and each bound applies only when set.
                if ( IPAddressFrom != Undefined && si.IPAddress < IPAddressFrom )
                    return false;

                if ( IPAddressTo != Undefined && si.IPAddress > IPAddressTo )
                    return false;

                // A session with no user agent passes this test, whereas a missing Referer fails
                // when a Referer pattern is set.
                if ( Useragent != null && si.UserAgent != null && !StringFunctions.MatchesExt2( si.UserAgent, Useragent ) )
                    return false;

                if ( Referer != null )
                    if ( si.Referer != null )
                        {
                        if ( !StringFunctions.MatchesExt2( si.Referer, Referer ) )
                            return false;
                        }
                    else
                        return false;

                if ( HostHeader != null && si.HostHeader != null && !StringFunctions.MatchesExt2( si.HostHeader, HostHeader ) )
                    return false;

                // Like Referer, a missing entry script fails once a pattern is set; HostHeader
                // above lets a missing value pass.
                if ( EntryScript != null )
                    if ( si.EntryScript == null )
                        return false;
                    else if ( !StringFunctions.MatchesExt2( si.EntryScript, EntryScript ) )
                        return false;

                // "!*" or "-" asks for sessions without a cookie, meaning null or empty. Any other
                // pattern requires a cookie that matches it.
                if ( SessionCookie != null )
                    if ( SessionCookie == "!*" || SessionCookie == "-" )
                        {
                        if ( si.Key.Cookie != null && si.Key.Cookie != String.Empty )
                            return false;
                        }
                    else
                        if ( si.Key.Cookie == null || !StringFunctions.MatchesExt2( si.Key.Cookie, SessionCookie ) )
                            return false;

                if (OutsideRange(Hits, si.Hits))
                    return false;

                if (OutsideRange(Pages, si.Pages))
                    return false;

                if (OutsideRange(Async, si.AsyncRequests))
                    return false;

                if (OutsideRange(TimeTaken, si.TimeTakenMax))
                    return false;

                // Counts the hits that are neither scripts nor async requests.
                if ( OutsideRange( NoScript, si.Hits - si.Scripts - si.AsyncRequests ) )
                    return false;

                if ( OutsideRange( ClientErrors, si.ClientErrors ) )
                    return false;

                if ( OutsideRange( ServerErrors, si.ServerErrors ) )
                    return false;

                // Whole minutes, truncated: 4 minutes 50 seconds gives 4.
                var diff = si.EndTime - si.StartTime;
                var min = (int)diff.TotalMinutes;

                // Duration's To is made exclusive by lowering a copy by one. To = 5 accepts 4
                // whole minutes but rejects 5.
                var range = Duration;
                if ( range.To != Undefined )
                    range.To--; // Alter copy of structure only

                if ( OutsideRange( range, min ) )
                    return false;

                // Pages and Async per Minute filters

                int ppm = 0, apm = 0;

                range = PagesPerMinute;
                if (range.To != Undefined)
                    range.To--; // Alter copy of structure only

                // The rate is the pages after the first divided by the elapsed minutes, truncated:
                // 11 pages over 2.5 minutes gives 10 / 2.5 = 4. A session with one page or fewer
                // fails when a lower bound is set. With more pages but zero elapsed time, the rate
                // is not checked and the session passes.
                if (si.Pages > 1)
                    {
                    if (diff.TotalMinutes > 0)
                        {
                        ppm = (int)((si.Pages - 1) / diff.TotalMinutes);
                        if (OutsideRange(range, ppm))
                            return false;
                        }
                    }
                else if (range.From != Undefined)
                    return false;

                range = AsyncPerMinute;
                if (range.To != Undefined)
                    range.To--; // Alter copy of structure only

                // Applies the same rate rule, with the same exclusive To, to async requests.
                if (si.AsyncRequests > 1)
                    {
                    if (diff.TotalMinutes > 0)
                        {
                        apm = (int)((si.AsyncRequests - 1) / diff.TotalMinutes);
                        if (OutsideRange(range, apm))
                            return false;
                        }
                    }
                else if (range.From != Undefined)
                    return false;

                for ( int i = 0; i < Flags.Length; i++ )
                    if ( OutsideRange( Flags[ i ], si.Flags[ i ] ) )
                        return false;

                for ( int i = 0; i < IDs.Length; i++ )
                    if ( IDs[ i ] != null )
                        if ( si.IDs[ i ] == null || si.IDs[ i ][ IDs[ i ] ] == null )
                            return false;

                for ( int i = 0; i < Paths.Length; i++ )
                    if ( Paths[ i ] > 0 && si.Paths[ i ] != Paths[ i ] - 1 )
                        return false;

                if ( Countries != null )
                    {
                    bool isMatch = false;

                    for ( int i = 0; i < Countries.Length; i++ )
                        if ( Countries[ i ] == si.Country || Countries[ i ] == "??" && si.Country == null )
                            {
                            isMatch = true;
                            break;
                            }

                    if ( !isMatch )
                        return false;
                    }


                // Bot detection tests the user agent with StringFunctions.Matches against each
                // known pattern. Both bot tests are skipped when the session has no user agent or
                // no bot list is passed.
                if ( ExcludeBots && si.UserAgent != null && knownBots != null )
                    for ( int i = 0; i < knownBots.Length; i++ )
                        if ( StringFunctions.Matches( si.UserAgent, knownBots[ i ] ) )
                            return false;

                if ( IncludeBots && si.UserAgent != null && knownBots != null )
                    {
                    bool isMatch = false;
                    for ( int i = 0; i < knownBots.Length; i++ )
                        if ( StringFunctions.Matches( si.UserAgent, knownBots[ i ] ) )
                            {
                            isMatch = true;
                            break;
                            }

                    if ( !isMatch )
                        return false;
                    }

                // Network tests apply only when the filter lists indices and a non-empty networks
                // array is passed; otherwise the session passes them. The session counts as found
                // if its IP lies in any referenced network.
                if ( IncludeNetworks || ExcludeNetworks )
                    if ( Networks != null && Networks.Length > 0 && networks != null && networks.Length > 0 )
                        {
                        bool found = false;

                        for ( int i = 0; i < Networks.Length; i++ )
                            if ( Networks[ i ] < networks.Length && networks[ Networks[ i ] ].IsInNetwork( si.IPAddress ) )
                                {
                                found = true;
                                break;
                                }

                        if ( ExcludeNetworks && found )
                            return false;

                        if ( IncludeNetworks && !found )
                            return false;
                        }

                return true;
                }
            }

        /// <summary>
        /// Returns true when val is below a set From or above a set To, so the bounds themselves
        /// pass. For example, Hits From 2 To 10 accepts 2 through 10.
        /// </summary>
        private bool OutsideRange( Range range, int val )
            {
            if ( range.From != Undefined && val < range.From )
                return true;

            if ( range.To != Undefined && val > range.To ) // To is already exclusive
                return true;

            return false;
            }

        #endregion
        }

    #endregion
    }
