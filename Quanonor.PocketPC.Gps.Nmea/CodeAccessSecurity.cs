/*
 * Checks a public key blob against a fixed list of allowed keys and throws SecurityException when
 * none matches. GpsDevice's constructor calls it with the calling assembly's key. The list is
 * built once, at type initialization, by joining the 32-byte PublicKeyPrefix to each of four
 * 128-byte key bodies, which gives four 160-byte candidates.
 */
using System;
using System.Collections;
using System.Security;
using System.Security.Cryptography;
using System.Security.Policy;

namespace Quanonor.PocketPC.Gps.Nmea
{
	internal class CodeAccessSecurity
	{
        static private ArrayList CreateAllowedPublicKeys()
        {
            ArrayList al = new ArrayList();
            al.Add(AddPublicKeyPrefix(new byte[128]));
            al.Add(AddPublicKeyPrefix(new byte[128]));
            al.Add(AddPublicKeyPrefix(new byte[128]));
            al.Add(AddPublicKeyPrefix(new byte[128]));

            return al;
        }

        /// <summary>
        /// Static field initializers run in textual order, so this array must stay above
        /// AllowedPublicKeys. If it were moved below, CreateAllowedPublicKeys would copy from a
        /// null prefix and type initialization would fail.
        /// </summary>
        static byte[] PublicKeyPrefix = new byte[] 
            {
                000, 036, 000, 000, 
	            004, 128, 000, 000, 
	            148, 000, 000, 000, 
                006, 002, 000, 000, 
	            000, 036, 000, 000, 
	            000, 000, 000, 000, 
	            000, 004, 000, 000, 
	            001, 000, 001, 000
        };

        static ArrayList AllowedPublicKeys = CreateAllowedPublicKeys();


        static private byte[] AddPublicKeyPrefix(byte[] publicKey)
        {
            // 160 is the 32-byte prefix plus a 128-byte body. A longer body would not fit and the
            // second CopyTo would throw.
            byte[] temp = new byte[160];

            PublicKeyPrefix.CopyTo(temp, 0);
            publicKey.CopyTo(temp, PublicKeyPrefix.Length);
            return temp;
        }

        static public void ValidatePublicKey(byte[] publicKey)
        {
            bool matched;

            if (publicKey != null) {
                // A candidate matches only if its length is equal and every byte is equal except
                // at indices 20 through 23, which are never compared. A 160-byte key differing
                // only at index 21 matches; one differing at index 24 does not.
                foreach (byte[] cand in AllowedPublicKeys) {
                    if (cand.Length == publicKey.Length) {
                        matched = true;
                        for (int i = 0; i < cand.Length; i++) {
                            if (i >= 20 && i <= 23) {
                                continue;
                            }
                            if (cand[i] != publicKey[i]) {
                                matched = false;
                                break;
                            }
                        }
                        if (matched) {
                            return;
                        }
                    }
                }
            }

            // Reached for a null key, for a key whose length fits no candidate, or when every
            // candidate has a mismatching byte.
            throw new SecurityException("You are not allowed to call this DLL directly");
        }
    }
}
