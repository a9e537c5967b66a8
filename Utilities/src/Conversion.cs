/*
 * Converts between text, bytes and hex strings, reads a stream into a list of lines, and cuts a
 * list into chunks. StringToHex and HexToString both go through ASCII and use the same nibble
 * order, so they round-trip, and only uppercase A to F are accepted as hex digits.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

namespace Utilities
{
	public class Conversion
	{
		public static ArrayList ConvertToStrings (Stream inStream)
		{
			ArrayList ret=new ArrayList();

			StreamReader reader=new StreamReader(inStream);

			// Lines are read only from a readable stream; closing the reader also closes the
			// caller's stream, and each stored line has its terminator stripped.
			if (inStream.CanRead)
			{
				string line="";
				while (line!=null)
				{
					line=reader.ReadLine();
					if (line!=null)
					{
						ret.Add(line);
					}
				}
				reader.Close();
			}
			return ret;
		}
		public static string StringToHex(string stringInput)
		{
			byte[] bytes=System.Text.Encoding.ASCII.GetBytes ( stringInput );
			return BytesToHex(bytes);
		}
		public static string HexToString(string hexInput)
		{
			// Each byte takes two characters, so an odd length cannot be decoded.
			if (hexInput.Length%2==1)
			{
				throw(new ApplicationException("invalid hex input: "+hexInput));
			}
			byte[] bytes=new byte[hexInput.Length/2];
			int i;
			int low,hi,val;
			for (i=0;i<(hexInput.Length/2);i++)
			{
				// The first character of each pair is the low nibble, matching BytesToHex: "A4"
				// gives 10 + (4<<4) = 74, the byte 0x4A.
				low=HexCharToInt(hexInput[2*i]);
				hi=HexCharToInt(hexInput[2*i+1]);
				hi=hi<<4;
				val=low+hi;
				bytes[i]=(byte)val;
			}
			StringBuilder stringOutput=new StringBuilder();
			stringOutput.Append ( System.Text.Encoding.ASCII.GetChars ( bytes ) );
			return stringOutput.ToString();
		}
		public static string BytesToHex(byte[] bytes)
		{
			byte[] backwards=new byte[bytes.Length*2];
			int i;
			for (i=0;i<bytes.Length;i++)
			{
				// The low nibble is written first, so 0x4A becomes "A4", not "4A".
				backwards[2*i]=(byte)(bytes[i]&0x0f);
				backwards[2*i+1]=(byte)((bytes[i]&0xf0)>>4);
			}
			StringBuilder stringOutput=new StringBuilder();
			foreach (byte b in backwards)
			{
				stringOutput.Append(IntToHexChar(b));
			}
			return stringOutput.ToString();
		}
		private static int HexCharToInt(char hexCharacter)
		{
			switch (hexCharacter)
			{
				case '0':return 0;
				case '1':return 1;
				case '2':return 2;
				case '3':return 3;
				case '4':return 4;
				case '5':return 5;
				case '6':return 6;
				case '7':return 7;
				case '8':return 8;
				case '9':return 9;
				case 'A':return 10;
				case 'B':return 11;
				case 'C':return 12;
				case 'D':return 13;
				case 'E':return 14;
				case 'F':return 15;
				default:throw new ArgumentException("bad input: "+hexCharacter);
			}
		}
		private static char IntToHexChar(int zeroThroughFifteen)
		{
			switch (zeroThroughFifteen)
			{
				case 0:return '0';
				case 1:return '1';
				case 2:return '2';
				case 3:return '3';
				case 4:return '4';
				case 5:return '5';
				case 6:return '6';
				case 7:return '7';
				case 8:return '8';
				case 9:return '9';
				case 10:return 'A';
				case 11:return 'B';
				case 12:return 'C';
				case 13:return 'D';
				case 14:return 'E';
				case 15:return 'F';
				default:throw new ArgumentException("bad input: "+zeroThroughFifteen);
			}
		}
		public static ArrayList SplitIntoSubLists(ArrayList input, int maxSublistSize)
		{
			ArrayList ret=new ArrayList();
			if (input.Count==0)
			{
				return ret;
			}
			// A new sublist opens only when the current one is full and another item arrives, so
			// five items with size 2 give [a,b], [c,d], [e] and no empty trailing list.
			ret.Add( new ArrayList() );
			foreach (object o in input)
			{
				// splice if necessary
				ArrayList arr=ret[ret.Count-1] as ArrayList;
				if (arr.Count>=maxSublistSize)
				{
					ret.Add( new ArrayList() );
					arr=ret[ret.Count-1] as ArrayList;
				}
				// add to splice
				arr.Add(o);
			}
			return ret;
		}
	}
}
