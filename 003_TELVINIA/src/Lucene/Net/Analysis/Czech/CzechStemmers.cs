using System;
using Lucene.Net.Analysis.Cz;
using Lucene.Net.Analysis.Miscellaneous;

namespace Lucene.Net.Analysis.Czech
{
	/// <summary>
	/// Light Czech stemmer for text with diacritics: Lucene's CzechStemmer (case endings, possessive
	/// endings, normalisation of the stem's end). The input is lowercased first.
	/// </summary>
	public class CzechStemmerLight : IStemmer
	{
		private readonly CzechStemmer _stemmer = new CzechStemmer();

		public virtual string Stem(string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;
			char[] buffer = input.ToLowerInvariant().ToCharArray();
			return new string(buffer, 0, _stemmer.Stem(buffer, buffer.Length));
		}
	}

	/// <summary>
	/// Aggressive Czech stemmer for text with diacritics: the light stem, then comparative, diminutive,
	/// augmentative and derivational suffixes are cut as well.
	/// </summary>
	public class CzechStemmerAgressive : CzechStemmerLight
	{
		public override string Stem(string input)
		{
			return CzechSuffixRules.StemAgressive(base.Stem(input), false);
		}
	}

	/// <summary>
	/// Light Czech stemmer that ignores diacritics: the input is folded to ASCII and the light rules are
	/// matched in their unaccented form, so "červené" and "cervene" give the same stem.
	/// </summary>
	public class CzechStemmerLightAI : IStemmer
	{
		public virtual string Stem(string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;
			return CzechSuffixRules.StemLight(CzechSuffixRules.Fold(input.ToLowerInvariant()));
		}
	}

	/// <summary>
	/// Aggressive Czech stemmer that ignores diacritics (see CzechStemmerLightAI and CzechStemmerAgressive).
	/// </summary>
	public class CzechStemmerAgressiveAI : CzechStemmerLightAI
	{
		public override string Stem(string input)
		{
			return CzechSuffixRules.StemAgressive(base.Stem(input), true);
		}
	}

	/// <summary>
	/// Suffix rules the Czech stemmers need beyond Lucene's light CzechStemmer: the light rules in
	/// unaccented form, and the aggressive steps. A step cuts the suffix of the first rule whose suffix
	/// ends the word, if the word is longer than the rule's minimal length.
	/// </summary>
	internal static class CzechSuffixRules
	{
		private sealed class Rule
		{
			public int MinLength;
			public string[] Suffixes;
			public string[] SuffixesAI;
		}

		private static Rule R(int minLength, string suffixes)
		{
			string[] list = suffixes.Split(' ');
			string[] listAI = new string[list.Length];
			for (int i = 0; i < list.Length; i++)
				listAI[i] = Fold(list[i]);
			return new Rule { MinLength = minLength, Suffixes = list, SuffixesAI = listAI };
		}

		private static readonly Rule[] CaseEndings = {
			R(7, "atech"),
			R(6, "ětem etem atům"),
			R(5, "ech ich ích ého ěmi emi ému ěte ete ěti eti ího iho ími ímu imu ách ata aty ých ama ami ové ovi ými"),
			R(4, "em es ém ím ům at ám os us ým mi ou"),
			R(3, "a e i o u ů y á é í ý ě") };

		private static readonly Rule[] PossessiveEndings = { R(5, "ov in ův") };

		private static readonly Rule[] Comparative = { R(5, "ejš ějš") };

		private static readonly Rule[] Diminutive = {
			R(7, "oušek"),
			R(6, "eček éček iček íček enek ének inek ínek áček aček oček uček anek onek unek ánek"),
			R(5, "ečk éčk ičk íčk enk énk ink ínk áčk ačk očk učk ank onk unk átk ánk ušk"),
			R(4, "ek ék ík ik ák ak ok uk"),
			R(3, "k") };

		private static readonly Rule[] Augmentative = {
			R(6, "ajzn"),
			R(5, "izn isk"),
			R(4, "ák") };

		private static readonly Rule[] Derivational = {
			R(8, "obinec"),
			R(7, "ionář"),
			R(6, "ovisk ovstv ovišt ovník"),
			R(5, "ásek loun nost teln ovec ovík ovtv ovin štin enic inec itel"),
			R(4, "árn ěnk ián ist isk išt itb írn och ost ovn oun out ouš ušk kyn čan kář néř ník ctv stv"),
			R(3, "áč ač án an ář as ec en ěn éř íř ic in ín it iv ob ot ov oš ul yn čn ák ik") };

		/// <summary>
		/// Removes diacritics with Lucene's ASCII folding ("červený" gives "cerveny").
		/// </summary>
		public static string Fold(string text)
		{
			char[] input = text.ToCharArray();
			char[] output = new char[input.Length * 4];
			int length = ASCIIFoldingFilter.FoldToASCII(input, 0, output, 0, input.Length);
			return new string(output, 0, length);
		}

		/// <summary>
		/// The light rules for unaccented text: case endings, possessive endings, then normalisation.
		/// </summary>
		public static string StemLight(string word)
		{
			word = Apply(Apply(word, CaseEndings, true), PossessiveEndings, true);
			if (word.Length == 0)
				return word;
			string normalized = NormalizeEnd(word, true);
			if (normalized != word)
				return normalized;
			// Otherwise "e" before the last letter drops out ("pes", "psa"); "ů" has no unaccented
			// mark to tell it from "u", so its rule stays out of the unaccented set.
			if (word.Length > 1 && word[word.Length - 2] == 'e')
				word = word.Remove(word.Length - 2, 1);
			return word;
		}

		/// <summary>
		/// The aggressive steps applied to a light stem.
		/// </summary>
		public static string StemAgressive(string lightStem, bool ai)
		{
			if (string.IsNullOrEmpty(lightStem))
				return lightStem;
			string word = Apply(lightStem, Comparative, ai);
			word = Apply(word, Diminutive, ai);
			word = Apply(word, Augmentative, ai);
			word = Apply(word, Derivational, ai);
			return word.Length > 0 ? NormalizeEnd(word, ai) : word;
		}

		private static string Apply(string word, Rule[] step, bool ai)
		{
			for (int i = 0; i < step.Length; i++)
			{
				if (word.Length <= step[i].MinLength)
					continue;
				string[] suffixes = ai ? step[i].SuffixesAI : step[i].Suffixes;
				for (int j = 0; j < suffixes.Length; j++)
				{
					if (word.EndsWith(suffixes[j], StringComparison.Ordinal))
						return word.Substring(0, word.Length - suffixes[j].Length);
				}
			}
			return word;
		}

		/// <summary>
		/// čt gives ck, št gives sk, a final c/č gives k and z/ž gives h (in unaccented text ct, st, c, z).
		/// </summary>
		private static string NormalizeEnd(string word, bool ai)
		{
			if (word.EndsWith(ai ? "ct" : "čt", StringComparison.Ordinal))
				return word.Substring(0, word.Length - 2) + "ck";
			if (word.EndsWith(ai ? "st" : "št", StringComparison.Ordinal))
				return word.Substring(0, word.Length - 2) + "sk";
			char last = word[word.Length - 1];
			if (last == 'c' || last == 'č')
				return word.Substring(0, word.Length - 1) + "k";
			if (last == 'z' || last == 'ž')
				return word.Substring(0, word.Length - 1) + "h";
			return word;
		}
	}
}
