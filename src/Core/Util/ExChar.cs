/*
 * Builds a random string of the requested length. Each character is drawn uniformly from a pool
 * made by joining the enabled character sets. The short overload uses lowercase, uppercase and
 * digits, a pool of 62 characters, and leaves out the special set.
 */
using System;

namespace quaravel.IntegratedMarketing.Core.Util
{
    public static class ExChar
    {
        public static string GetChar(int Length)
        {
            return GetChar(Length, true, true, true, false);
        }

        public static string GetChar(int Length, bool Lower, bool Upper, bool Num, bool Special)
        {
            string temp = "";
            string str = "";
            // A fresh generator is created on every call and seeded from a new GUID's hash, so
            // calls made within the same clock tick still get different seeds.
            Random seed = new Random(Guid.NewGuid().GetHashCode());

            if (Lower)
                temp += "abcdefghijklmnopqrstuvwxyz";
            if (Upper)
                temp += "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            if (Num)
                temp += "0123456789";
            if (Special)
                temp += "~!@#$%^&*()_+`-=[]{}\\|:\";'<>,.?/αβγδεζηθικλμνξοπρστυφχψωΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩабвгдеёжзийклмнопрстуфхцчшщъыьэюяАБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯㄅㄉˇˋㄓˊ˙ㄚㄞㄢㄦㄆㄊㄍㄐㄔㄗㄧㄛㄟㄣㄇㄋㄎㄑㄕㄘㄨㄜㄠㄤㄈㄌㄏㄒㄖㄙㄩㄝㄡㄥāáǎàōóǒòêēéěèīíǐìūúǔùǖǘǚǜüァィゥヴェォカヵキクケヶコサシスセソタチツッテトヰンナニヌネノハヒフヘホヱマミムメモャョヮヲぁぃぅぇぉかきくけこんさしすせそたちつってとゐなにぬねのはひふへほゑまみむめもゃゅょゎを。，、；：？！…—·ˉˇ¨‘’“”々～‖∶＂＇｀｜〃〔〕〈〉《》「」『』．〖〗【】（）［］｛｝ⅠⅡⅢⅣⅤⅥⅦⅧⅨⅩⅪⅫ⒈⒉⒊⒋⒌⒍⒎⒏⒐⒑㈠㈡㈢㈣㈤㈥㈦㈧㈨㈩⑴⑵⑶⑷⑸⑹⑺⑻⑼⑽⒒⒓⒔⒕⒖⒗⒘⒙⒚⒛①②③④⑤⑥⑦⑧⑨⑩⑾⑿⒀⒁⒂⒃⒄⒅⒆⒇≈≡≠＝≤≥＜＞≮≯∷±＋－×÷／∫∮∝∞∧∨∑∏∪∩∈∵∴⊥∥∠⌒⊙≌∽√°′″＄￡￥‰％℃¤￠┌┍┎┏┐┑┒┓─┄┈├┝┞┟┠┡┢┣│┆┊┬┭┮┯┰┱┲┳┼┽┾┿╀╁╂╃└┕┖┗┘┙┚┛━┅┉┤┥┦┧┨┩┪┫┃┇┋┴┵┶┷┸┹┺┻╄╅╆╇╈╉╊╋§№△☆★○●◎◇◆□■△▲※→←↑↓〓＃＆＠＼＾＿￣―♂♀";

            // A Length of zero or less returns an empty string. If every flag is false the pool is
            // empty, and Substring throws on the first pass. Characters can repeat.
            for (int ctr = 0; ctr < Length; ctr++)
            {
                str += temp.Substring(seed.Next(0, temp.Length), 1);
            }

            return str;
        }
    }
}
