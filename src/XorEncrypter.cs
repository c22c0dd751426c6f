using UnityEngine;

/// <summary>
/// Provides methods to encrypt and decrypt using the XOR algorithm.
/// </summary>
public static class XorEncrypter
{
    /// <summary>
    /// Encrypts the input byte array and returns an array two bytes longer,
    /// holding the final checksum and key location.
    /// 
    /// Uses a key and the "ciphering loop" trick to avoid patterns.
    /// 
    /// The key must be shorter than 256 bytes.
    /// </summary>
    /// <param name="input">Input</param>
    public static byte[] XorEncrypt(byte[] input, byte[] key)
    {
        // The key position is stored in one byte, so a longer key could not be recorded.
        if (key.Length >= 256)
        {
            Debug.LogError("Key size must be < 256.");
            return null;
        }

        byte sum = 0;
        int key_loc = 0;

        byte[] output = new byte[input.Length + 2];

        // For every byte, XOR with the checksum, the key at the location and store it in the output
        // .. then add to the checksum the newly encrypted byte
        for (int idx = 0; idx < input.Length; idx++)
        {
            // Each output byte depends on every earlier output through the running sum, so equal
            // input bytes at different positions rarely encrypt the same way.
            output[idx] = (byte)(input[idx] ^ sum ^ key[key_loc]);
            sum += output[idx];

            // Ciphering loop
            // Key location cycles through every byte of the key
            if (++key_loc == key.Length)
            {
                key_loc = 0;
            }
        }

        // Append the final sum and the final key location for later decryption
        output[output.Length - 2] = sum;
        output[output.Length - 1] = (byte)key_loc;

        return output;
    }

    /// <summary>
    /// Decrypts the input byte array and returns an array two bytes shorter,
    /// or null if the checksum does not match.
    /// 
    /// Uses a key and the "ciphering loop" trick to avoid patterns.
    /// 
    /// The key must be shorter than 256 bytes.
    /// </summary>
    /// <param name="input">Encrypted input.</param>
    public static byte[] XorDecrypt(byte[] input, byte[] key)
    {
        if (key.Length >= 256) 
        {
            Debug.LogError("Key size must be < 256.");
            return null;
        }

        // Walks backward from the stored sum and key position, undoing each step of the
        // encryption.
        byte sum = input[input.Length - 2];
        int key_loc = input[input.Length - 1];

        byte[] output = new byte[input.Length - 2];

        // Decrypt in the same way as encrypting, except subtracting from the sum
        for (int idx = output.Length - 1; idx >= 0; idx--)
        {
            // Moves back one key position before use, wrapping from 0 to the key's last byte.
            if (key_loc-- == 0)
            {
                key_loc = key.Length - 1;
            }

            sum -= input[idx];
            output[idx] = (byte)(input[idx] ^ sum ^ key[key_loc]);
        }

        // Check if final checksum and key location are zero
        if (sum == 0 && key_loc == 0)
            return output;

        return null;
    }
}
