using System;
using System.IO;
using System.Text;
using VaultLib;
using VaultClientNetLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// Utility class.
	/// </summary>
	public class OperationsMisc
	{
		/// <summary>
		/// Get the end of line setting for the current operating system.
		/// </summary>
		/// <returns>End of line type.</returns>
		public static int GetNativeEOL()
		{
			string strEOL = Environment.NewLine;
			// Any newline string other than these three returns Unknown.
			switch (strEOL)
			{
				case "\r\n":
					return (VaultEOLForm.CRLF);
				case "\n":
					return (VaultEOLForm.LF);
				case "\r":
					return (VaultEOLForm.CR);
				default:
					return (VaultEOLForm.None);
			}
		}



		/// <summary>
		/// Change the end of line representation in the file.
		/// </summary>
		/// <param name="fileNameIn">Files input name.</param>
		/// <param name="fileNameOut">Desired output name.</param>
		/// <param name="EOLin">Current end of line type.</param>
		/// <param name="EOLout">End of line type to change to.</param>
		public static void ChangeEOL(string fileNameIn, string fileNameOut, int EOLin, int EOLout)
		{
			StreamReader sr = new StreamReader(fileNameIn, Encoding.Default, true);
			// Peek forces the reader to detect the encoding from a byte order mark, so the writer
			// below is created with the encoding the file really uses.
			sr.Peek();
			StreamWriter sw = new StreamWriter(fileNameOut, false, sr.CurrentEncoding);
			char[] buffer = new char[1];
			string strNewLine = "";

			//determine what the end of line should look like at the output
			if (EOLout == VaultEOLForm.CRLF)
			{
				strNewLine += '\r';
				strNewLine += '\n';
			}
			else if (EOLout == VaultEOLForm.CR)
			{
				strNewLine += '\r';
			}
			else if (EOLout == VaultEOLForm.LF)
			{
				strNewLine += '\n';
			}
			else
			{
				throw new Exception("invalid EOL specified!");
			}

			// Set after a CR LF pair has been written as one line ending, so the LF is dropped on
			// the next read.
			bool bSkipChar = false;

			//iterate through the input file reading character by character
			while (0 != sr.ReadBlock(buffer, 0, 1))
			{
				if (bSkipChar == true)
				{
					bSkipChar = false;
					continue;
				}

				char c = buffer[0];

				if (c == '\n')
				{
					// A lone LF is converted only when the input type is Lf. Otherwise it is
					// copied, so mixed endings stay as they are.
					if (EOLin == VaultEOLForm.LF)
					{
						sw.Write(strNewLine);
					}
					else
					{
						sw.Write(buffer);
					}
				}
				else if (c == '\r')
				{
					// A CR counts as a CrLf ending only when an LF follows it. A bare CR in a CrLf
					// file is copied unchanged.
					if ((EOLin == VaultEOLForm.CRLF) && (sr.Peek() == '\n'))
					{
						sw.Write(strNewLine);
						bSkipChar = true;
						continue;
					}
					else if (EOLin == VaultEOLForm.CR)
					{
						sw.Write(strNewLine);
					}
					else
					{
						sw.Write(buffer);
					}
				}
				else
				{
					sw.Write(buffer);
				}
			}

			// close the input and output streams
			sr.Close();
			sw.Close();
		}


		/// <summary>
		/// Change the end of line representation in the file.
		/// </summary>
		/// <param name="ci"></param>
		/// <param name="csi"></param>
		/// <param name="fileNameIn"></param>
		/// <param name="fileNameOut">Desired output name.</param>
		/// <param name="EOLin">Current end of line type.</param>
		/// <param name="EOLout">End of line type to change to.</param>
		/// <param name="ExpandKeywords"></param>
		/// <returns>True if any change was made to file relative to inputfilename and outputfilename.</returns>
		public static bool TransformFile(ClientInstance ci, ChangeSetItem csi, string fileNameIn, ref string fileNameOut, int EOLin, int EOLout, bool ExpandKeywords)
		{
			bool bChg = false;		//do we change the end of line characters?
			bool bKeywordExpanded = false;		//did we expand any keywords?
			string commentStart = string.Empty;
			string commentEnd = string.Empty;
			//If RepositoryOptions.ExpandKeywords is false, then contradict the given ExpandKeywords value.
			const string cmtEnd = "-->";
			const string cmtStart = "<!--";
			// Keyword expansion can never be on when the repository option disables it.
			if (ci.TreeCache.RepositoryOptions.ExpandKeywords == false)
				ExpandKeywords = false;

			//There are two cases that call for changing the eol of the text file.
			//Case 1: EOL is not VaultEOLForm.Native, but EOLin doesn't match EOLout.
			//Case 2: EOL is VaultEOLForm.Native and the native EOL doesn't match EOLout,
			//	or the working folder options override the native EOL.
			if (EOLin != VaultEOLForm.None)
			{
				int nativeEOL = ci.NativeEOL;
				// For example, Auto input with a native CrLf and a target of Lf needs a change. So
				// does Auto input when the working folder overrides the native ending.
				if (((EOLin == VaultEOLForm.Native) &&
						(nativeEOL != EOLout))
					|| ((EOLin != VaultEOLForm.Native) &&
						(EOLin != EOLout))
					|| ((EOLin == VaultEOLForm.Native) && (ci.WorkingFolderOptions.OverrideNativeEOL > VaultEOLForm.Native)))
				{
					// Auto is replaced by the override value, or else by the native ending, so the
					// parser below sees a concrete input type.
					if ((EOLin == VaultEOLForm.Native) && (ci.WorkingFolderOptions.OverrideNativeEOL > VaultEOLForm.Native))
						EOLin = ci.WorkingFolderOptions.OverrideNativeEOL;
					else if (EOLin == VaultEOLForm.Native)
						EOLin = nativeEOL;
					bChg = true;
				}
			}

			if (ExpandKeywords == true)
			{		//determine what commentStart and commentEnd are going to be
				string ext = System.IO.Path.GetExtension(csi.DisplayRepositoryPath);
				// Files without an extension are never expanded.
				if (ext == null || ext.Length < 1)
					ExpandKeywords = false;

				//do some comparing here to determine whether the extension is in the keywordexpansioninfo
				if (ExpandKeywords == true)
				{
					bool bFound = false;
					foreach (KeywordFile kf in ci.TreeCache.RepositoryOptions.KeywordExpansionInfo)
					{
						// Extensions are matched without regard to case.
						if (string.Compare(ext, kf.Extension, true) == 0)
						{
							commentStart = kf.CommentStart;
							commentEnd = kf.CommentEnd;
							bFound = true;
							break;
						}
					}
					if (bFound == false)
					{
						ExpandKeywords = false;
					}
				}
			}

			// Nothing is opened here and fileNameOut keeps its value.
			if (bChg == false && ExpandKeywords == false)
				return (false);

			StreamReader sr = new StreamReader(fileNameIn, Encoding.Default, true);
			sr.Peek();
			// Output always goes to a new temp file, whose path reaches the caller through
			// fileNameOut.
			fileNameOut = Path.GetTempFileName();
			StreamWriter sw = new StreamWriter(fileNameOut, false, sr.CurrentEncoding);
			char[] buffer = new char[1];
			string strEOLout = "";

			//determine what the end of line should look like at the output
			if (EOLout == VaultEOLForm.CRLF)
			{
				strEOLout += '\r';
				strEOLout += '\n';
			}
			else if (EOLout == VaultEOLForm.CR)
			{
				strEOLout += '\r';
			}
			else if (EOLout == VaultEOLForm.LF)
			{
				strEOLout += '\n';
			}
			else
			{
				throw new Exception("invalid EOL specified!");
			}


			//====================================================================================================================================
			//PARSE FILE

			bool bSkipChar = false;

			bool bAnyKeyword = false;
			bool bInKeyword = false;
			bool bFoundColon = false;
			bool bPushFromCache = false;//if bInKeyword is true, this denotes that the keyword argument is padded
			//to the width it had in the file.
			int tmpLength = 0;//we track how many chars were added when we are processing the argument to a keyword
			System.Text.StringBuilder sbTmp = new System.Text.StringBuilder(string.Empty);


			System.Collections.ArrayList alArguments = new System.Collections.ArrayList();//holds arguments to keywords
			System.Text.StringBuilder sbKeyword = new System.Text.StringBuilder(string.Empty);
			//iterate through the input file reading character by character
			string strRep;

			while (0 != sr.ReadBlock(buffer, 0, 1))
			{
				if (bSkipChar == true)
				{
					bSkipChar = false;
					continue;
				}

				char c = buffer[0];

				switch (c)
				{
					case '\r':
						if (bInKeyword == true)//write out buffered chars
						{
							sw.Write(sbTmp.ToString());
							sbTmp.Length = 0;
						}
						bAnyKeyword = false;
						bInKeyword = false;

						if (bChg == true)
						{
							if (EOLin == VaultEOLForm.CRLF && (sr.Peek() == '\n'))
							{
								sw.Write(strEOLout);
								bSkipChar = true;
							}
							else if (EOLin == VaultEOLForm.CR)
							{
								sw.Write(strEOLout);
							}
							else
							{
								sw.Write(buffer);
							}
						}
						else
						{
							sw.Write(buffer);
						}

						// Argument lines queued by the expander are written after the line ending,
						// one per line, each wrapped in the file type's comment markers.
						if (ExpandKeywords == true && alArguments.Count > 0)
						{		//write out the keywords!
							// Without conversion only the CR has been written so far. The LF is
							// pulled in now so the argument lines follow a complete line ending.
							if (bChg == false)	//still hadn't written out the last carriage return
							{
								if (sr.Peek() == '\n')
								{
									sw.Write('\n');
									bSkipChar = true;
								}
							}
							foreach (string strBw in alArguments)
							{
								sw.Write(commentStart);
								sw.Write(strBw);
								if (commentEnd != null && commentEnd.Length > 0)
								{
									sw.Write(commentEnd);
								}
								sw.Write(strEOLout);
							}
							alArguments.Clear();
						}
						break;
					case '\n':
						if (bInKeyword == true)
						{		//write out buffered chars
							sw.Write(sbTmp.ToString());
							sbTmp.Length = 0;
						}
						bAnyKeyword = false;
						bInKeyword = false;

						if (bChg == true)
						{
							if (EOLin == VaultEOLForm.LF)
							{
								sw.Write(strEOLout);
							}
							else
							{
								sw.Write(buffer);
							}
						}
						else
						{
							sw.Write(buffer);
						}

						if (ExpandKeywords == true && alArguments.Count > 0)
						{		//write out the keywords!
							foreach (string strBw in alArguments)
							{
								sw.Write(commentStart);
								sw.Write(strBw);
								if (commentEnd != null && commentEnd.Length > 0)
								{
									sw.Write(commentEnd);
								}
								sw.Write(strEOLout);
							}
							alArguments.Clear();
						}
						break;
					case '$':
						if (ExpandKeywords == true)
						{
							if (bInKeyword == true)
							{
								strRep = null;
								// The expander's result can switch expansion off for the rest of
								// the file.
								ExpandKeywords =
									KeywordExpander.Expand(sbKeyword.ToString(), ci,
									csi, ref strRep, ref alArguments);
								if (strRep != null)
									strRep = strRep.Replace("$", "_");

								// The fixed-width form keeps the original width. tmpLength counts
								// the characters after "::". For example, tmpLength 20 pads the
								// value to 18 characters plus the two surrounding spaces.
								if (bPushFromCache == true)
								{
									if (bFoundColon == true)
									{
										// The comment-wrapped form also gives up room for the
										// "-->" and "<!--" markers, so with tmpLength 20 the value
										// is padded to 11. A field narrower than that is not padded.
										strRep = string.Format(" {0}{1}{2} ", cmtEnd,
											(strRep != null ? strRep : string.Empty).PadRight(Math.Max(0, tmpLength - 2 - cmtEnd.Length - cmtStart.Length)),
											cmtStart);
									}
									else if (strRep != null)
									{
										strRep = string.Format(" {0} ", strRep.PadRight(Math.Max(0, tmpLength - 2)));
									}
									else
									{
										strRep = string.Format(" {0} ", string.Empty.PadRight(Math.Max(0, tmpLength - 2)));
									}
								}
								else
								{
									if (bFoundColon == true)
									{
										strRep = string.Format(" {0}{1}{2} ", cmtEnd, strRep, cmtStart);
									}
									else
									{
										strRep = string.Format(" {0} ", strRep);
									}
								}
								bInKeyword = false;
								bAnyKeyword = false;
								bKeywordExpanded = true;
								sw.Write(strRep);
								sw.Write(buffer);
							}
							else
							{
								// A dollar sign right after another, with no name between them,
								// selects the comment-wrapped form.
								if (bAnyKeyword == true && sbKeyword.Length == 0)
									bFoundColon = true;
								else
									bFoundColon = false;
								// Each new dollar sign starts a new candidate keyword and resets
								// the fixed-width state.
								sbKeyword.Length = 0;//clear it, since we're starting a potential new keyword
								bAnyKeyword = true;
								bPushFromCache = false;
								tmpLength = 0;
								sbTmp.Length = 0;
								sw.Write(buffer);
							}
						}
						else
						{
							sw.Write(buffer);
						}
						break;
					case ':':
						if (ExpandKeywords)
						{
							if (bInKeyword == true)
							{
								sbTmp.Append(buffer);
								if (bPushFromCache == true)
								{
									tmpLength++;
								}
							}
							else
							{
								if (bAnyKeyword == true)
								{
									//now check to see if this actually represents a valid keyword!
									if (KeywordExpander.IsKeyword(sbKeyword.ToString()))
									{
										bInKeyword = true;
										// A doubled colon selects the fixed-width form. The second
										// colon is written now and skipped on the next read.
										if (sr.Peek() == ':')
										{
											bPushFromCache = true;
											sw.Write(':');
											bSkipChar = true;
										}
									}
									else
									{
										// An unknown name ends the candidate, and the text passes
										// through unchanged.
										bInKeyword = false;
										bAnyKeyword = false;
									}
									sw.Write(buffer);
								}
								else
								{
									sw.Write(buffer);
								}
							}
						}
						else
						{
							sw.Write(buffer);
						}
						break;
					default:
						if (bInKeyword == true)
						{
							sbTmp.Append(buffer);
							if (bPushFromCache == true)
							{
								tmpLength++;
							}
						}
						else
						{
							//if still accumulating keyword name, add to the keyword buffer
							if (bAnyKeyword == true)
							{
								sbKeyword.Append(buffer);
								// Names longer than 10 characters are abandoned as keywords.
								if (sbKeyword.Length > 10)
								{
									bAnyKeyword = false;//too many chars
								}
								sw.Write(buffer);
							}
							else
							{
								sw.Write(buffer);
							}
						}
						break;
				}		//END switch
			}


			//write out the rest if necessary
			if (bInKeyword == true)
			{
				sw.Write(sbTmp.ToString());
			}

			//close the input and output streams
			sr.Close();
			sw.Close();
			// Returns true when line endings changed or any keyword was expanded.
			if (bKeywordExpanded == false)
				return (bChg);
			return (true);
		}
	}
}
