/*
 * Stores a password as SHA-512 applied twice to the text's UTF-16 bytes and never keeps the text
 * itself. The digest is saved as hyphen-separated hex and parsed back by splitting on hyphens. It
 * starts as the digest of the empty string.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    [ConceptVisible(false)]
    public class HashPassword : ConceptComponent
    {
        const string HashEntry = "Hash";

        byte[] _hash;
        readonly SHA512 _hashAlgorithm;

        public HashPassword()
        {
            try
            {
                // SHA512Cng throws PlatformNotSupportedException where CNG is unavailable. The
                // code then falls back to SHA512.Create.
                _hashAlgorithm = new SHA512Cng();
            }
            catch (PlatformNotSupportedException)
            {
                _hashAlgorithm = SHA512.Create();
            }

            _hash = GetHash(string.Empty);
        }

        public void SetPassword(string password)
        {
            // Null is ignored, so the old hash stays in place. DoChange signals the change only
            // when the hash was actually replaced.
            if (password != null)
            {
                _hash = GetHash(password);
                DoChange(this);
            }
        }

        public bool Check(string password)
        {
            // The comparison is byte by byte against the stored digest. A null password makes
            // Encoding.GetBytes throw.
            return _hash.SequenceEqual(GetHash(password));
        }

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            string hash = node.ReadString(HashEntry, string.Empty, messageCollector);

            // A missing or empty entry keeps the current hash and only reports a message when a
            // collector is given.
            if (!string.IsNullOrEmpty(hash))
            {
                _hash =
                hash.Split('-').Select(
                    bit => Convert.ToByte(bit, fromBase: 16)).ToArray();
            }
            else if (messageCollector != null)
            {
                messageCollector.Add(Intl.Text("Concept.Components.HashPassword.HashCodeError", "Hash code in the configuration is incorrect."));
            }
        }

        public override void WriteTo(IDataStoreNode node)
        {
            // BitConverter.ToString yields the form "0A-FF-…", which is exactly what ReadFrom
            // splits on '-' and parses as base-16 bytes.
            node.WriteString(HashEntry, BitConverter.ToString(_hash.ToArray()));
        }

        byte[] GetHash(string text)
        {
            // The inner digest (64 bytes) is hashed again, and the result is what gets stored and
            // compared.
            return _hashAlgorithm.ComputeHash(
                _hashAlgorithm.ComputeHash(Encoding.Unicode.GetBytes(text)));
        }
    }
}
