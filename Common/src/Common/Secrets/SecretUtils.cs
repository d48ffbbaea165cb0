/*
 * Computes and checks one-character checksums on a hex challenge made of 8-digit blocks. A block's
 * checksum is the sum of its digit values modulo 16, formatted by HexEncoding.ToString.
 * CombineChallengeWithChecksums and CombineAndBreakToBlocks append that checksum to each
 * 8-character block, giving 9-character blocks. ValidateBlock and ValidateChallenge recompute the
 * checksum and compare it with the ninth character. FilterChecksums strips the checksum again, and
 * EncodeFilteredChallenge turns the remaining hex text into bytes through HexEncoding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Caltavex.Utils;

namespace Caltavex.Common.Secrets
{
	public static class SecretUtils
	{
		/// <summary>
		/// The validation pattern is anchored only at the start, so it needs 9 hex digits at the
		/// beginning and longer input passes the check. The computation pattern is not anchored,
		/// so any string containing 8 hex digits in a row matches.
		/// </summary>
		private static readonly Regex _VALIDATION_FORMAT = new Regex("^[A-Fa-f0-9]{9}", RegexOptions.Compiled);
		private static readonly Regex _COMPUTATION_FORMAT = new Regex("[A-Fa-f0-9]{8}", RegexOptions.Compiled);
		private const int _HEXADECIMAL_RADIX = 16;
		private const int _BLOCK_LENGTH = 8;
		private const int _COMBINED_BLOCK_LENGTH = 9;

		// Validation Methods
		public static ChallengeValidationResult ValidateBlock(string block)
		{
			// The comparison uses the uppercased copy, so a lowercase ninth character is compared
			// in upper case. The regex check runs on the original block.
			string input = block.ToUpper();

			if (_VALIDATION_FORMAT.Match(block).Success == false)
			{
				return ChallengeValidationResult.InvalidBlockFormat;
			}

			// Only the first 8 characters are summed. Any characters after the ninth are never
			// looked at.
			string computedChecksum = _ComputeChecksum(input.Substring(0, _BLOCK_LENGTH));

			if (computedChecksum != input.Substring(_BLOCK_LENGTH, 1))
			{
				return ChallengeValidationResult.InvalidChecksum;
			}

			return ChallengeValidationResult.Success;
		}

		public static ChallengeValidationResult[] ValidateChallenge(string[] challenge)
		{
			// One result per block, in the same order. A null entry throws at ToUpper.
			ChallengeValidationResult[] results = new ChallengeValidationResult[challenge.Length];
			for (int i = 0; i < challenge.Length; i++)
			{
				results[i] = ValidateBlock(challenge[i]);
			}
			return results;
		}

		// Compute Methods
		public static string ComputeBlockChecksum(string block)
		{
			return _ComputeChecksum(block);
		}

		public static string[] ComputeChallengeChecksums(string[] challenge)
		{
			string[] checksums = new string[challenge.Length];
			for (int i = 0; i < challenge.Length; i++)
			{
				checksums[i] = ComputeBlockChecksum(challenge[i]);
			}
			return checksums;
		}

		// Bulk Computation Methods
		public static string CombineChallengeWithChecksums(string challenge)
		{
			StringBuilder combinedChallenge = new StringBuilder();

			// Integer division drops a trailing partial block. For example, 20 characters give 2
			// blocks and the last 4 are ignored.
			int blocks = challenge.Length / _BLOCK_LENGTH;
			for (int i = 0; i < blocks; i++)
			{
				string block = challenge.Substring(_BLOCK_LENGTH * i, _BLOCK_LENGTH);
				combinedChallenge.Append(block);
				// ComputeBlockChecksum throws FormatException if a block has no run of 8 hex
				// digits.
				combinedChallenge.Append(ComputeBlockChecksum(block));
			}
			return combinedChallenge.ToString();
		}

		public static string[] CombineAndBreakToBlocks(string challenge)
		{
			string combinedChallenge = CombineChallengeWithChecksums(challenge);

			// Uses the same block count as CombineChallengeWithChecksums, so each 9-character
			// slice lines up with one block plus its checksum. For example, 16 characters become
			// 18 and split into two 9-character blocks.
			int blocks = challenge.Length / _BLOCK_LENGTH;
			string[] blockedChallenge = new string[blocks];
			for (int i = 0; i < blocks; i++)
			{
				blockedChallenge[i] = combinedChallenge.Substring(_COMBINED_BLOCK_LENGTH * i, _COMBINED_BLOCK_LENGTH);
			}

			return blockedChallenge;
		}

		// Filter Methods
		public static string[] FilterChecksums(string[] challenge)
		{
			string[] response = new string[challenge.Length];

			for (int i = 0; i < challenge.Length; i++)
			{
				// Keeps the first 8 characters of each block and drops the checksum. A block
				// shorter than 8 characters throws ArgumentOutOfRangeException.
				response[i] = challenge[i].Substring(0, _BLOCK_LENGTH);
			}

			return response;
		}

		// Encoding Methods
		public static byte[] EncodeFilteredChallenge(string[] challenge)
		{
			List<byte> response = new List<byte>();

			for (int i = 0; i < challenge.Length; i++)
			{
				// Blocks are converted and appended in order, so the byte array follows the
				// challenge order.
				response.AddRange(HexEncoding.GetBytes(challenge[i]));
			}

			return response.ToArray();
		}

		// Utility Methods
		private static string _ComputeChecksum(string input)
		{
			// Input with no run of 8 hex digits is rejected. Once it passes, every character of
			// input is passed to HexToDecimal, not only the matched run.
			if (_COMPUTATION_FORMAT.Match(input).Success == false)
			{
				throw new FormatException("Input string is not in the correct format.");
			}
			int sum = 0;
			foreach (char c in input)
			{
				sum += HexEncoding.HexToDecimal(c);
			}
			// Reduces the total to 0 through 15 so that it fits in one hex digit. For example,
			// 12345678 sums to 1+2+…+8 = 36, and 36 % 16 = 4.
			sum = sum % _HEXADECIMAL_RADIX;
			return HexEncoding.ToString(new byte[] { Convert.ToByte(sum) }, "X");
		}
	}
}
