/*
 * Round-trips strings through EncryptedString, including characters outside ASCII, and checks that
 * the ciphertext differs from the plaintext and that a different passphrase does not recover it.
 */
using System;
using Xunit;

public class EncryptedStringTests
{
    [Fact]
    public void DecryptsWithItsPassphraseOnly()
    {
        string encrypted = EncryptedString.EncryptString("s3cret-Pass", "passphrase one");

        Assert.NotEqual("s3cret-Pass", encrypted);
        Assert.Equal("s3cret-Pass", EncryptedString.DecryptString(encrypted, "passphrase one"));
        string other;
        // A wrong passphrase can either throw or return garbage; both count as a failure, so a
        // throw is mapped to null.
        try
        {
            other = EncryptedString.DecryptString(encrypted, "another phrase");
        }
        catch (Exception)
        {
            other = null;
        }
        Assert.NotEqual("s3cret-Pass", other);

        // Letters beyond ASCII come back as they went in.
        Assert.Equal("pässwörd-Ü", EncryptedString.DecryptString(EncryptedString.EncryptString("pässwörd-Ü", "passphrase one"), "passphrase one"));
    }
}
