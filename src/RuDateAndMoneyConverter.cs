/*
 * Writes a sum of money in Russian words: rubles always in words, kopecks in two digits or, with
 * the Full variant, in words too. The sum is rounded to whole kopecks first. Thousands and kopecks
 * are feminine (одна тысяча, две копейки); 11 to 14 take the plural genitive (одиннадцать рублей).
 */
using System;
using System.Collections.Generic;

namespace Docs.Common.NumToTxt
{
    public static class RuDateAndMoneyConverter
    {
        private static readonly string[] hundreds = { "", "сто", "двести", "триста", "четыреста", "пятьсот", "шестьсот", "семьсот", "восемьсот", "девятьсот" };
        private static readonly string[] tens = { "", "десять", "двадцать", "тридцать", "сорок", "пятьдесят", "шестьдесят", "семьдесят", "восемьдесят", "девяносто" };
        private static readonly string[] teens = { "десять", "одиннадцать", "двенадцать", "тринадцать", "четырнадцать", "пятнадцать", "шестнадцать", "семнадцать", "восемнадцать", "девятнадцать" };
        private static readonly string[] units = { "", "один", "два", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
        private static readonly string[] unitsFeminine = { "", "одна", "две", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };

        /// <summary>
        /// 1234.56 gives "Одна тысяча двести тридцать четыре рубля 56 копеек" when firstCapital is
        /// true.
        /// </summary>
        public static string CurrencyToTxt(double amount, bool firstCapital)
        {
            return ToText(amount, firstCapital, false);
        }

        /// <summary>
        /// As CurrencyToTxt, with the kopecks in words: "... рубля пятьдесят шесть копеек".
        /// </summary>
        public static string CurrencyToTxtFull(double amount, bool firstCapital)
        {
            return ToText(amount, firstCapital, true);
        }

        private static string ToText(double amount, bool firstCapital, bool full)
        {
            long total = (long)Math.Round(amount * 100);
            long rubles = total / 100;
            long kopecks = total % 100;

            string text = Number(rubles, false) + " " + Plural(rubles, "рубль", "рубля", "рублей") + " "
                + (full ? Number(kopecks, true) : kopecks.ToString("00")) + " " + Plural(kopecks, "копейка", "копейки", "копеек");

            return firstCapital ? char.ToUpper(text[0]) + text.Substring(1) : text;
        }

        private static string Number(long n, bool feminine)
        {
            if (n == 0)
            {
                return "ноль";
            }

            List<string> words = new List<string>();
            Add(words, n / 1000000000, false, "миллиард", "миллиарда", "миллиардов");
            Add(words, n / 1000000 % 1000, false, "миллион", "миллиона", "миллионов");
            Add(words, n / 1000 % 1000, true, "тысяча", "тысячи", "тысяч");
            Add(words, n % 1000, feminine, null, null, null);
            return string.Join(" ", words);
        }

        /// <summary>
        /// Adds the words of one group of three digits and, for thousands and above, its name.
        /// </summary>
        private static void Add(List<string> words, long n, bool feminine, string one, string few, string many)
        {
            if (n == 0)
            {
                return;
            }

            words.Add(hundreds[n / 100 % 10]);
            long t = n % 100;
            if (t >= 10 && t < 20)
            {
                words.Add(teens[t - 10]);
            }
            else
            {
                words.Add(tens[t / 10]);
                words.Add((feminine ? unitsFeminine : units)[t % 10]);
            }
            words.RemoveAll(w => w == "");
            if (one != null)
            {
                words.Add(Plural(n, one, few, many));
            }
        }

        private static string Plural(long n, string one, string few, string many)
        {
            n %= 100;
            if (n >= 11 && n <= 14)
            {
                return many;
            }

            switch (n % 10)
            {
                case 1:
                    return one;
                case 2:
                case 3:
                case 4:
                    return few;
                default:
                    return many;
            }
        }
    }
}
