/*
 * Builds channel names for the messaging layer: a type prefix, then '#', then the naming tokens
 * joined by '+'. GenerateChannelName picks the prefix from the ChannelIdentifier. For a two-party
 * private chat it cleans the tokens with StripInvalidChars and sorts them, so both sides arrive at
 * the same name.
 */
using System;

using UnityEngine;

using DraroZo.Services.Client;

namespace DraroZo.Services.Utils {
    public class MessageUtils {
        // These have to be unique to AV, because anyone can make a channel.
        private const string PUBLIC_CHANNEL_IDENTIFIER = "PUBLIC";
        private const string PRIVATE_CHANNEL_IDENTIFIER = "PRIVATE";
        private const string SYSTEM_MESSAGE_IDENTIFIER = "SYSTEM";
        private const string INSTANCE_CONTROL_CHANNEL_IDENTIFIER = "CONTROL";
        private const string INTERNAL_NOTIFICATION_CHANNEL_IDENTIFIER = "INTERNALNOTIFICATION";

        private const char CHANNEL_NAME_DELIMITER = '#';
        private const char CHANNEL_TOKEN_DELIMITER = '+';

        private const float CHANNEL_CHECK_INTERVAL = 0.25f;

        public MessageUtils() {

        }

        public static string GenerateChannelName( ChannelIdentifier channelIdentifier, params string[] namingTokens ) {
            // _channelName structure
            // {T}#{SID}+{UID}
            // Example: "PUBLIC#someSizdfdslJBG439feJGVfet+player-235jgl"
            // I want to avoid nasty logic looking for such and such thing in a split, so we just expect this same structure each time

            if( namingTokens == null || namingTokens.Length == 0 ) {
                // A null or empty token list returns string.Empty, while an unmapped identifier
                // further down returns null, so callers see two different failure values.
                Debug.LogError( "Missing naming tokens, couldn't create a channel" );
                return string.Empty;
            }

            string prefix;

            switch( channelIdentifier ) {
                case ChannelIdentifier.PUBLIC_CHAT:
                    prefix = PUBLIC_CHANNEL_IDENTIFIER;
                    break;
                case ChannelIdentifier.PRIVATE_CHAT:
                    prefix = PRIVATE_CHANNEL_IDENTIFIER;
                    break;
                case ChannelIdentifier.SYSTEM_MESSAGE:
                    prefix = SYSTEM_MESSAGE_IDENTIFIER;
                    break;
                case ChannelIdentifier.CONTROL_DATA:
                    prefix = INSTANCE_CONTROL_CHANNEL_IDENTIFIER;
                    break;
                case ChannelIdentifier.INTERNAL_NOTIFICATIONS:
                    prefix = INTERNAL_NOTIFICATION_CHANNEL_IDENTIFIER;
                    break;
                default:
                    // A null prefix marks an identifier with no mapping and sends control to the
                    // error return at the end.
                    prefix = null;
                    break;
            }

            if( prefix != null ) {
                // Private chat is special...We should generate a channel name based off the users concatenated, so that everyone will generate the same name if sending/receiving a message
                if( channelIdentifier == ChannelIdentifier.PRIVATE_CHAT && namingTokens.Length == 2 ) {
                    // Stripping and sorting happen in place on namingTokens, so an array passed
                    // directly, rather than as separate arguments, is changed for the caller. For
                    // example, ("player-b", "player-a") becomes "playerb" and "playera", which
                    // sort to "PRIVATE#playera+playerb" whichever order the two users pass.
                    for( int i = 0; i < namingTokens.Length; i++ ) {
                        namingTokens[i] = StripInvalidChars( namingTokens[i] );
                    }
                    Array.Sort( namingTokens );
                    return string.Format( "{0}{1}{2}{3}{4}", prefix, CHANNEL_NAME_DELIMITER, namingTokens[0], CHANNEL_TOKEN_DELIMITER, namingTokens[1] );
                }

                // Every other case, including a private chat with one or three tokens, joins the
                // tokens unchanged, so the name keeps characters such as '-' and depends on token
                // order. PUBLIC_CHAT with ("s1", "player-2") gives "PUBLIC#s1+player-2".
                string namingPostfix = string.Empty;
                for( int i = 0; i < namingTokens.Length; i++ ) {
                    if( i == namingTokens.Length - 1 )
                        namingPostfix += namingTokens[i];
                    else
                        namingPostfix += namingTokens[i] + CHANNEL_TOKEN_DELIMITER;
                }
                
                return string.Format( "{0}{1}{2}", prefix, CHANNEL_NAME_DELIMITER, namingPostfix );

            }

            Debug.LogError( string.Format( "Error trying to general internal name for channel {0} (type: {1})", namingTokens.ToString(), channelIdentifier.ToString() ) );
            return null;
        }

        public static string StripInvalidChars( string input ) {
            // Every character outside ASCII letters and digits is removed, so dashes, spaces and
            // non-Latin letters all vanish. A new Regex is built on each call, and a null input
            // throws from Replace.
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex( "[^a-zA-Z0-9]" );
            return rgx.Replace( input, string.Empty );
        }
    }
}
