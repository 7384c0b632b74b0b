/*
 * Treats each key as a base-94 fraction whose digits are the characters '!' to '~', a missing
 * trailing digit counting as '!'. TumblerSplit is the only generator: two empty operands give the
 * seed "A", an empty low operand goes to _TumblerPrevious, an empty high one to _TumblerNext.
 * Otherwise it copies the shared prefix and writes digits a quarter of the way from low to high,
 * carrying remainders into finer digits. The helpers share no state beyond the constants and the
 * seed key.
 */
using System;
using System.Text;

namespace NordeRixSuiteForms.Outliner
{
	#region Hyper-Tumblers

	/// <summary>Simple API to handle hypertumblers.</summary>
	public class Tumbler
	{
		/// <summary>
		/// Digits run from '!' to '~', 94 values; a digit's value below is its character minus
		/// MIN_VALUE.
		/// </summary>
		const char MIN_VALUE='!';
		const char MAX_VALUE='~';
		/// <summary>
		/// APPEND_ADD is the step _TumblerNext adds to the last character; SPLIT_FACTOR puts a
		/// split one quarter of the way from low to high.
		/// </summary>
		const Int32 APPEND_ADD=2;
		const Int32 SPLIT_FACTOR=4;
		const Int32 c_nTestTumblers=500000;

		public Tumbler() {}

		#region API

		/// <summary>
		/// A position past the end reads as '!', digit value 0, so "A" weighs the same as "A!!";
		/// characters outside the range are clamped.
		/// </summary>
		static char _GetAdjustedValueAtOffset(string strValue, Int32 nOffset)
		{
			Int32 nTlen=strValue.Length;
			if (nOffset>=nTlen) return '!';
			else if (strValue[nOffset]<'!') return '!';
			else if (strValue[nOffset]>'~') return '~';
			else return strValue[nOffset];
		}

		/// <summary>Returns true if a tumbler string is legal.</summary>
		/// <param name="strValue">Tumber string to check.</param>
		public static bool	IsValid(string strValue)
		{
			int c=strValue.Length;
			for (Int32 i=0; i<c; ++i)
			{
				if (strValue[i]>MAX_VALUE) return false;
				if (strValue[i]<MIN_VALUE) return false;
			}

			return true;
		}

		/// <summary>
		/// Adds one to the digit before nDigitLast, wrapping '~' to '!' and carrying further left
		/// until some digit absorbs it.
		/// </summary>
		static void _TumblerCarry(StringBuilder strValue, Int32 nDigitLast)
		{
			for (Int32 nDigitPlace=nDigitLast-1; nDigitPlace>=0; --nDigitPlace)
			{
				if (++strValue[nDigitPlace]>MAX_VALUE || strValue[nDigitPlace]<MIN_VALUE)
					strValue[nDigitPlace]=MIN_VALUE;
				else return;
			}
		}
	
		/// <summary>
		/// Keeps leading digits worth 4 or less and lowers the first digit worth more by one: "A"
		/// gives "@", "#B" gives "#A".
		/// </summary>
		static StringBuilder	_TumblerPrevious(string strTumblerHigh)
		{
			Int32 nThighlen=strTumblerHigh.Length;
			StringBuilder strResult=new StringBuilder(nThighlen+2); // room for a carry plus a terminator

			// Allow room for an addition carry and room for a terminator
			strResult.Length=nThighlen+2;

			// Set up to decrement the first digit
			int nDigit=_GetAdjustedValueAtOffset(strTumblerHigh, 0)-MIN_VALUE;
			if (nDigit==0 && strTumblerHigh.TrimEnd(MIN_VALUE).Length==0) { strResult.Length=0; return strResult; }

			// Expand all leading minimal tubmers
			Int32 nIndx=0;
			for (; nIndx<=nThighlen; ++nIndx)
			{
				// If can't decrememnt it, keep this digit
				if (nDigit > SPLIT_FACTOR) break;

				// Copy and advance the character
				strResult[nIndx]=_GetAdjustedValueAtOffset(strTumblerHigh, nIndx);
				nDigit = _GetAdjustedValueAtOffset(strTumblerHigh, nIndx+1)-MIN_VALUE;
			} 
		
			// Every digit, including one padding '!', was worth 4 or less, so it borrows from the
			// last digit above '!' and follows it with '~'; "#" becomes the double-quote character
			// then '~'.
			if (nIndx>nThighlen)
			{
				// Overflowed the tumbler, carry borrow it into the leading digit
				for (; nIndx>=0; --nIndx)
				{
					if (strResult[nIndx]>MIN_VALUE) 
					{
						--strResult[nIndx]; // borrow
						strResult[++nIndx]=MAX_VALUE;  // 1 equals 2/3+1/3
						break; // valid value
					}
				}
			}
			else strResult[nIndx]=(Char)(nDigit-1+MIN_VALUE);

			strResult.Length=nIndx+1; // leave room for a delimiter

			return strResult;
		}

		/// <summary>
		/// Needs a non-empty key: raises the last character by 2, or appends '#' when it is already
		/// '|' or higher, so "A" gives "C" and "A|" gives "A|#".
		/// </summary>
		static StringBuilder	_TumblerNext(string strTumblerLow)
		{
			Int32 nTlowLen=strTumblerLow.Length;
			StringBuilder strResult=new StringBuilder(strTumblerLow, nTlowLen+2); // room for a carry plus a terminator
			strResult.Length=nTlowLen+2;

			// if close to full, add a new digit level, otherwise 2/3rds
			if (strResult[nTlowLen-1]>='|')
			{
				strResult[nTlowLen]='#';
				strResult.Length=nTlowLen+1;
			}else
			{
				strResult[nTlowLen-1]=(char)(strResult[nTlowLen-1]+APPEND_ADD);
				strResult.Length=nTlowLen;
			}
            
			return strResult;
		}
		
		/// <summary>Get a suitable tumbler between two existing tumblers.</summary>
		/// <param name="strTumblerLow">The left side of the split.</param>
		/// <param name="strTumblerHigh">The right side of the split.</param>
		/// <remarks>If either is empty, appends or prepends.</remarks>
		public static string TumblerSplit(string strTumblerLow, string strTumblerHigh)
		{
			try
			{
				Int32 nTlowLen=strTumblerLow.Length;
				Int32 nThighlen=strTumblerHigh.Length;
				Int32 nMax=(nTlowLen>nThighlen)?nTlowLen:nThighlen;
				Int32 nMin=(nTlowLen>nThighlen)?nThighlen:nTlowLen;
				StringBuilder strResult=new StringBuilder(nMax+2); // account for addition carry and terminator

				// Start the result string off with both the operands maximum lengths
				strResult.Length=nMax+2;// account for addition carry and terminator

				// Check for a null, values
				if (nTlowLen==0 && nThighlen==0) return s_FirstTumblerValue;
				if (nTlowLen==0) strResult=_TumblerPrevious(strTumblerHigh);
				else if (nThighlen==0) strResult=_TumblerNext(strTumblerLow);
				else
				{
					Int32 nIndx=0;
					// Shared digits are copied; if no position differs after padding, as with "A"
					// and "A!", the empty string is returned.
					for (; nIndx<nMax; ++nIndx) // build the new tumbler
					{
						Char cLow=_GetAdjustedValueAtOffset(strTumblerLow, nIndx);
						Char cHigh=_GetAdjustedValueAtOffset(strTumblerHigh, nIndx);

						if  (cLow==cHigh) // still the same digit so carry it over
						{
							strResult[nIndx]=cLow;
						}else
						{
							Int32 nDif=cHigh-cLow;
							// A gap of 4 or more fits in one digit: low 'A' and high 'Q' differ by
							// 16, so the key ends in 'A'+4, which is 'E'.
							if (nDif>=SPLIT_FACTOR)
							{
								Int32 nWip=nDif/SPLIT_FACTOR;
								if (nWip==0) nWip=1;
								strResult[nIndx]=(Char)(cLow+nWip);

								// It only overflows in a crafty edge condition
								if (strResult[nIndx]==MIN_VALUE)
								{
									strResult[nIndx+1]='g';
									strResult.Length=nIndx+2;
								}else
									strResult.Length=nIndx+1; // leave room for the delimiter

								break; // done
							}
							else
							{
								// Narrow gaps take (high + 3 × low) / 4 and push the remainder,
								// times 94, into the next digit; for "A" and "B", 129/4 gives 'A'
								// with remainder 1, the next gap is 94, and 94/4 = 23 gives '8',
								// so "A8".
								Int32 nDif2=_GetAdjustedValueAtOffset(strTumblerHigh, nIndx)-MIN_VALUE+(_GetAdjustedValueAtOffset(strTumblerLow, nIndx)-MIN_VALUE)*(SPLIT_FACTOR-1);
								Int32 nWip=nDif2/SPLIT_FACTOR;
								Int32 nPassMod=nDif2%SPLIT_FACTOR;
								Int32 nAbove;

								for (nAbove=0; (nIndx+nAbove)<=nMin+1 && nDif<SPLIT_FACTOR; ++nAbove) // 1 to prevent an overflow "+1"
								{
									// A digit value above 93 wraps and carries one into the digits
									// already written.
									if (nWip>MAX_VALUE-MIN_VALUE) // Carry
									{
										nWip-=MAX_VALUE-MIN_VALUE+1;
										_TumblerCarry(strResult, nIndx+nAbove);
									}
                            
									strResult[nIndx+nAbove]=(Char)(nWip+MIN_VALUE);
									nDif=nPassMod*(MAX_VALUE-MIN_VALUE+1)+(_GetAdjustedValueAtOffset(strTumblerHigh, nIndx+nAbove+1)-MIN_VALUE)-(_GetAdjustedValueAtOffset(strTumblerLow, nIndx+nAbove+1)-MIN_VALUE);
									nDif2=nPassMod*(MAX_VALUE-MIN_VALUE+1)+(_GetAdjustedValueAtOffset(strTumblerHigh, nIndx+nAbove+1)-MIN_VALUE+(_GetAdjustedValueAtOffset(strTumblerLow, nIndx+nAbove+1)-MIN_VALUE)*(SPLIT_FACTOR-1));
									nWip=nDif2/SPLIT_FACTOR;
									nPassMod=nDif2%SPLIT_FACTOR;
								}
								if (nWip>MAX_VALUE-MIN_VALUE) // Carry
								{
									nWip-=MAX_VALUE-MIN_VALUE+1;
									_TumblerCarry(strResult, nIndx+nAbove);
								}
                        
								strResult[nIndx+nAbove]=(Char)(nWip+MIN_VALUE);

								// A key ending in '!' would weigh the same as one without it, so
								// '~' follows the zero digit.
								if (nWip==0) // overflow, step back a level
								{
									strResult[nIndx+nAbove+1]=MAX_VALUE;
									strResult.Length=nIndx+nAbove+2;
								}else
									strResult.Length=nIndx+nAbove+1; 

								break; // done
							}
						}
					}

					// Identical operands leave no room for a split
					if (nIndx>=nMax) return "";
				}
		
				return strResult.ToString();
			}
			catch(Exception e) 
			{
				// Any failure, such as a null operand, is rethrown with both operands in the
				// message and the original as inner exception.
				throw new Exception(String.Format("TumblerSplit: {0} {1}", strTumblerLow, strTumblerHigh), e);
			};
		}

		// Test against an array
		static void TestTumblers()
		{
			// Seeded with 0 so runs repeat; after five appended keys it removes one with chance 10
			// in 99 or inserts a split key at a random place, printing each step.
			string[] Tumblers=new string[c_nTestTumblers];
			Random random=new Random(0);

			Tumblers[0]=s_FirstTumblerValue;
			Tumblers[1]=TumblerSplit(Tumblers[0], "");
			Tumblers[2]=TumblerSplit(Tumblers[1], "");
			Tumblers[3]=TumblerSplit(Tumblers[2], "");
			Tumblers[4]=TumblerSplit(Tumblers[3], "");

			for (long i=5; i<c_nTestTumblers; ++i)
			{
				Console.Write("Loop {0} ", i);
				Int32 position=random.Next((Int32)i);
				Int32 roll=random.Next(99);

				// 10% chance to collapse the array else 90% chance to expand it
				// note that the random number result range is 0 to range but
				// exclusive of the range.
				if (roll<10)
				{
					Tumblers[position]="";
					for (int j=position; j<i; ++j) Tumblers[j]=Tumblers[j+1];
					i-=2;
				}else
				{
					if (position==i)
					{
						Console.Write("Append to .{0}: ", Tumblers[i-1].ToString());
						Tumblers[position]=TumblerSplit(Tumblers[i-1], "");
					}else
					{
						// copy the existing array items out of the way
						for (int j=(int)i-1; j>=position; --j)
							Tumblers[j+1]=Tumblers[j];
					
						Tumblers[position]="";

						// make sure the tumbler does not collide with the last tumber
						if (position==0)
						{
							Console.Write("Prepending to .{0}: ", Tumblers[position+1].ToString());
							Tumblers[position]=TumblerSplit("", Tumblers[position+1]);
						}else
						{
							Console.Write("Splitting between .{0} and .{1}: ", Tumblers[position-1].ToString(), Tumblers[position+1].ToString());
							Tumblers[position]=TumblerSplit(Tumblers[position-1], Tumblers[position+1]);
						}
					}

					Console.Write(".{0}\n", Tumblers[position].ToString());
				}
			}
		}
        
		// Members
		static string s_FirstTumblerValue="A";
		#endregion
	}
	#endregion
}
