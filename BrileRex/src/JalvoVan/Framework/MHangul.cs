/*
 * Splits precomposed Hangul syllables into initial, medial and final jamo using the standard
 * Unicode composition arithmetic. The three tables follow Unicode jamo order, so an index computed
 * from the code point maps straight to a character.
 */
namespace JalvoVan.Framework
{
    #region Using...

    using System;

    #endregion

    #region 한글 스트링 클래스...

    /// <summary>
    /// 한글 스트링 클래스
    /// </summary>
    public static class MHangul
    {
        #region Const...

        [NonSerialized]
        public  static readonly char[] First = { 'ㄱ', 'ㄲ', 'ㄴ', 'ㄷ', 'ㄸ', 'ㄹ', 'ㅁ', 'ㅂ', 'ㅃ', 'ㅅ', 'ㅆ',
            'ㅇ', 'ㅈ', 'ㅉ', 'ㅊ', 'ㅋ', 'ㅌ', 'ㅍ', 'ㅎ' };
        [NonSerialized]
        public  static readonly char[] Middle = { 'ㅏ', 'ㅐ', 'ㅑ', 'ㅒ', 'ㅓ', 'ㅔ', 'ㅕ', 'ㅖ', 'ㅗ', 'ㅘ', 'ㅙ',
            'ㅚ', 'ㅛ', 'ㅜ', 'ㅝ', 'ㅞ', 'ㅟ', 'ㅠ', 'ㅡ', 'ㅢ', 'ㅣ' };
        /// <summary>
        /// Index 0 is a space, meaning "no final consonant", so the 28 entries match Unicode's 28
        /// final slots.
        /// </summary>
        [NonSerialized]
        public  static readonly char[] Last = { ' ', 'ㄱ', 'ㄲ', 'ㄳ', 'ㄴ', 'ㄵ', 'ㄶ', 'ㄷ', 'ㄹ', 'ㄺ', 'ㄻ',
            'ㄼ', 'ㄽ', 'ㄾ', 'ㄿ', 'ㅀ', 'ㅁ', 'ㅂ', 'ㅄ', 'ㅅ', 'ㅆ', 'ㅇ', 'ㅈ', 'ㅊ', 'ㅋ', 'ㅌ', 'ㅍ', 'ㅎ' };

        #endregion

        #region 초성 헤더를 분리하는 함수...

        /// <summary>
        /// 한글 자모로 분할 향상된 버전 초성 추출 (초)
        /// </summary>

        public static void ExtractFirst(char c, out char first)
        {
            // 44032 is U+AC00 '가' and 588 = 21 × 28 syllables per initial. The input must be a
            // syllable in 가..힣, or the index falls outside First and an IndexOutOfRangeException
            // is thrown.
            first = First[(c - 44032) / 588];
        }

        #region 초성 중성 종성 분리

        /// <summary>
        /// 한글 자모로 분할 향상된 버전 (초,중,종)
        /// </summary>

        public static void Split(char c, out char first, out char middle, out char last)
        {
            // Results stay '\0' for a part that is not found.
            first = '\0';
            middle = '\0';
            last = '\0';

            // 한글 음절(가~힣, 11172자) 밖의 글자는 초성 자모만 찾는다.
            if (c - 44032 < 0 || c - 44032 >= 11172)
            {
                for (int i = 0; i < First.Length; i++)
                {
                    if (c == First[i])
                    {
                        first = c;
                        return;
                    }
                }
                return;
            }

            // For example, '각' (44033) gives tmp 1: First[0] 'ㄱ', Middle[1 % 588 / 28 = 0] 'ㅏ',
            // Last[1] 'ㄱ'.
            int tmp = c - 44032;
            first = First[tmp / 588];

            try
            {
                middle = Middle[tmp % 588 / 28];
            }
            catch (Exception)
            {
            }

            try
            {
                last = Last[tmp % 28];
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #endregion
    }

    #endregion
}
