/*
 * Downloads a page as Shift_JIS text and pulls out links that end in an image extension.
 * getImageUrlList calls readPage once and runs one regex over the whole text, and a nested test
 * class prints the result for a fixed page.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using WebImageLib;

namespace WIS2ch
{
	/// <summary>
	/// ImagesFrom.
	/// </summary>
	public class ImagesFrom2ch : IWebImage
	{
		private static Encoding sjisEnc = Encoding.GetEncoding("Shift_JIS");

		public ImagesFrom2ch()
		{
		}

		/// <summary>
		/// Download errors reach the caller, and the finally block still closes the reader, stream
		/// and client.
		/// </summary>
		public static string readPage(string url)
		{			
			string resStr = "";
			WebClient wc = null;
			Stream st = null;
			StreamReader sr = null;

			try
			{			
				wc = new WebClient();
				st = wc.OpenRead(url);
				sr = new StreamReader(st, sjisEnc);
				resStr = sr.ReadToEnd();
			}
			finally
			{
				if (sr != null ) sr.Close();
				if (st != null) st.Close();
				if (wc != null) wc.Dispose();
			}

			return resStr;
		}

        public string[] getImageUrlList(string url)
        {
            ArrayList URLList = new ArrayList();
            string ptn = "h?ttp://([#-9A-~?=:@]+\\.(?:jpeg|jpg|bmp|gif|png))";
            Regex r = new Regex(ptn, RegexOptions.IgnoreCase);
            MatchCollection m = r.Matches(readPage(url));
            for (int i = m.Count - 1; i >= 0; i--)
            {
                string uri = "http://" + m[i].Groups[1].Value;
                URLList.Add(uri);
            }
            return (string[])URLList.ToArray(typeof(string));
        }

        public class Test2ch
        {
            static void Main()
            {
                // テスト
                Console.WriteLine("start");

                string url = "http://yomi.bbspink.com/ascii2d/dat/1164843870.dat";
                ImagesFrom2ch l = new ImagesFrom2ch();
                string[] list = l.getImageUrlList(url);
                Console.WriteLine("Lines -- " + list.Length);
                for(int i=0; i < list.Length; i++)
                    Console.WriteLine(list[i]);
                Console.WriteLine("");
            }
        }

    }

}
