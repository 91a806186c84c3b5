/*
 * Applies and builds deltas over interchangeable accessors. Callers attach delta, source and
 * target with the setters, then call Apply to rebuild a target from a delta plus an optional
 * source, or call Create or CreateChunk to encode a target into a delta. Apply reads a header and
 * hands each window to a window decoder. When another header follows a finished delta, the output
 * just built becomes the source of the next delta, and output alternates between the caller's
 * target and a temporary file. Create writes a header and then windows until the encoder covers no
 * more target bytes, while CreateChunk spreads the same work over repeated calls, one piece of
 * delta per call; failures return false or -1 and leave the reason in ErrorMessage.
 */
using System;
using System.IO;
using VaultLib;

namespace VCDiff
{
    public class VCDiff
    {
        /// <summary>
        /// Delta bytes: Apply reads from it, while Create and CreateChunk write to it.
        /// </summary>
        private VCDiffAccessor DeltaAccessor;
        /// <summary>
        /// Where Apply writes decoded output; during chained deltas it is switched between the
        /// caller's target and the temporary file.
        /// </summary>
        private VCDiffAccessor TargetAccessor;
        /// <summary>
        /// Base data for the windows; null means none, and during chained deltas it is pointed at
        /// the previous output.
        /// </summary>
        private VCDiffAccessor SourceAccessor;
        /// <summary>
        /// Accessor for the temporary file made at the first chained delta; it is null until then
        /// and is set back to null at the start of each Apply.
        /// </summary>
        private VCDiffAccessor TempAccessor;

        /// <summary>
        /// Holds the reason for the last false or -1 return; a later success never clears it.
        /// </summary>
        public string ErrorMessage = "no error";

        /// <summary>
        /// Target offset where the next CreateChunk window starts; it grows by each window's
        /// covered length and is never reset.
        /// </summary>
        ulong ChunkFinished = 0;
        //CRC engine
        private static RunningCRC32 _crcEngine = new RunningCRC32();

        public static RunningCRC32 CRCEngine
        {
            get { return _crcEngine; }
        }

        /// <summary>
        /// Running CRC of the decoded target; Apply restarts it at each header, so after chained
        /// deltas it covers only the last delta's output.
        /// </summary>
        private uint _targetCRC = 0;

        /// <summary>
        /// When false, Apply neither starts nor finishes the CRC and tells each window decoder to
        /// skip it; once turned off it stays off for this instance.
        /// </summary>
        private bool doCRC = true;

        public void TurnOffRunningCRC()
        {
            doCRC = false;
        }

        public uint TargetCRC
        {
            get { return _targetCRC; }
        }

        /// <summary>
        /// Seekable streams are rewound here; a non-seekable stream is taken from its current
        /// position.
        /// </summary>
        public void SetDelta(Stream deltaStream)
        {
            DeltaAccessor = new VCDiffStreamAccessor(deltaStream);

            if (deltaStream.CanSeek)
            {
                DeltaAccessor.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Wraps the array without copying, starting at index 0. CreateChunk needs this form,
        /// because it casts the accessor to reset it for each chunk.
        /// </summary>
        public void SetDelta(ref byte[] deltaArray)
        {
            DeltaAccessor = new VCDiffArrayAccessor(ref deltaArray);
        }

        /// <summary>
        /// For an array delta this is the count written since the last reset, not the array size.
        /// </summary>
        public ulong GetDeltaLength()
        {
            return DeltaAccessor.GetLength();
        }

        public void SetTarget(Stream targetStream)
        {
            TargetAccessor = new VCDiffStreamAccessor(targetStream);

            if (targetStream.CanSeek)
            {
                TargetAccessor.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Clears the source so later windows are coded with no base data.
        /// </summary>
        public void SetSource()
        {
            SourceAccessor = null;
        }

        /// <summary>
        /// Unlike SetDelta and SetTarget, this rewinds the stream without checking CanSeek.
        /// </summary>
        public void SetSource(Stream sourceStream)
        {
            SourceAccessor = new VCDiffStreamAccessor(sourceStream);
            SourceAccessor.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Folder for the temporary file used by chained deltas, created if it does not exist; null
        /// or empty uses Path.GetTempFileName instead.
        /// </summary>
        public string WorkingFolderPath = null;

        /// <summary>
        /// Returns true once every window has been decoded into the target, or false with
        /// ErrorMessage set if no delta is set or a header, window or decode step fails.
        /// </summary>
        public bool Apply()
        {
            VCDiffWindowDecoder windowDecoder;
            ulong WindowSize;
            VCDiffHeader Header;
            VCDiffWindow Window;
            bool fileDone = false;

            //reset run-time values
            if (doCRC)
            {
                _crcEngine.Begin(ref _targetCRC);
            }

            //read the VCDiff header
            if (DeltaAccessor == null)
            {
                ErrorMessage = "no delta file specified - use SetDelta()";
                return false;
            }

            DeltaAccessor.Seek(0, SeekOrigin.Begin);

            Header = new VCDiffHeader();
            if (!Header.Read(DeltaAccessor))
            {
                ErrorMessage = Header.ErrorMessage;
                return false;
            }

            if (SourceAccessor != null)
                SourceAccessor.Seek(0, SeekOrigin.Begin);
                        
            fileDone = false;
            TempAccessor = null;
            // True while TargetAccessor is the temp file, meaning the newest output is not yet in
            // the caller's target.
            bool EvenCombo = false;
            // The caller's target, kept so the final output can be placed back into it.
            VCDiffAccessor FirstTarget = TargetAccessor;
            // Stays empty unless a temp file is made; the cleanup at the end keys on it.
            string TempName = "";
            while (true)
            {
                //read the VCDiff window
                Window = new VCDiffWindow();
                // The loop treats fileDone as one delta ended with another header following, and
                // WindowSize 0 as the delta data being exhausted.
                if (!Window.Read(DeltaAccessor, out WindowSize, out fileDone))
                {
                    ErrorMessage = Window.ErrorMessage;
                    return false;
                }

                // Chained delta: the output just built becomes the source, and the next delta
                // writes to the other of the caller's target and the temp file. With two deltas,
                // delta 1 writes the target, delta 2 reads it and writes temp, and the end step
                // copies temp back. With three deltas, delta 3 reads temp and writes the target,
                // so no copy is needed.
                if (fileDone)
                {
                    //reset run-time values
                    if (doCRC)
                    {
                        _crcEngine.Begin(ref _targetCRC);
                    }

                    //read the VCDiff header
                    Header = new VCDiffHeader();
                    if (!Header.Read(DeltaAccessor))
                    {
                        ErrorMessage = Header.ErrorMessage;
                        return false;
                    }

                    SourceAccessor = TargetAccessor;
                    SourceAccessor.Seek(0, SeekOrigin.Begin);

                    if (TargetAccessor != null)
                    {
                        //Create temporary file to iteratively process
                        //write to it
                        if (TempAccessor == null)
                        {
                            if (WorkingFolderPath == null
                                || WorkingFolderPath == string.Empty)
                            {
                                TempName = Path.GetTempFileName();
                            }
                            else
                            {
                                //Try our provided path
                                if (!Directory.Exists(WorkingFolderPath))
                                    Directory.CreateDirectory(WorkingFolderPath);
                                // Probes tmp_vcd0.tmp, tmp_vcd1.tmp and so on; if the first two
                                // already exist, the file becomes tmp_vcd2.tmp.
                                int tmp = 0;
                                TempName = Path.Combine(WorkingFolderPath
                                    , "tmp_vcd" + tmp + ".tmp");
                                //find an unused file name
                                while (File.Exists(TempName))
                                {
                                    ++tmp;
                                    TempName = Path.Combine(WorkingFolderPath
                                    , "tmp_vcd" + tmp + ".tmp");
                                }
                            }
                            FileStream FS = File.Create(TempName);
                            // SetTarget replaces TargetAccessor, but FirstTarget still holds the
                            // caller's target.
                            SetTarget(FS);
                            TempAccessor = TargetAccessor;
                            EvenCombo = true;
                        }
                        else
                        {
                            // Writes go to whichever of the two did not just become the source.
                            if (EvenCombo)
                                TargetAccessor = FirstTarget;
                            else
                                TargetAccessor = TempAccessor;

                            // Truncated so bytes from an older, longer output do not trail after
                            // the new one.
                            TargetAccessor.SetLength(0);
                            TargetAccessor.Seek(0, SeekOrigin.Begin);

                            EvenCombo = !EvenCombo;
                        }
                    }
                    // The first window of the new delta is read on the next pass.
                    continue;
                }

                // End of delta data: if the newest output is in the temp file, it is copied over
                // the caller's target, which is then trimmed to that length. The temp file is then
                // closed and deleted.
                if (WindowSize == 0)
                {
                    if (EvenCombo)
                    {
                        FirstTarget.Seek(0, SeekOrigin.Begin);
                        TempAccessor.Seek(0, SeekOrigin.Begin);
                        CopyStream(TempAccessor, FirstTarget, TempAccessor.GetLength());
                        FirstTarget.SetLength(TempAccessor.GetLength());
                    }
                    if (TempName != "")
                    {
                        TempAccessor.Close();
                        System.IO.File.Delete(TempName);
                    }
                    break;
                }

                //decode the VCDiff window
                windowDecoder = new VCDiffWindowDecoder(Window, DeltaAccessor, TargetAccessor, SourceAccessor);
                if (!doCRC)
                {
                    //If we dont need the CRC saves an extra pass over the data.
                    windowDecoder.TurnOffRunningCRC();
                }
                // The decoder writes this window's output to TargetAccessor and updates the
                // running CRC through the reference.
                if (!windowDecoder.Apply(ref _targetCRC))
                {
                    ErrorMessage = windowDecoder.ErrorMessage;
                    return false;
                }

                // Flushed after each window, so the output is in the stream before it can serve as
                // a later source.
                TargetAccessor.Flush();
            }

            if (doCRC)
            {
                //finish target CRC
                _crcEngine.End(ref _targetCRC);
            }
            return true;
        }

        /// <summary>
        /// Encodes the target, against the source if one is set, into DeltaAccessor as a header
        /// followed by windows; returns false with ErrorMessage set on failure.
        /// </summary>
        public bool Create()
        {
            //delta generation
            ulong targetPos = 0;
            VCDiffHeader Header;
            VCDiffWindow Window;
            VCDiffWindowEncoder windowEncoder;
            ulong TargetPos;

            if (TargetAccessor == null)
            {
                ErrorMessage = "no target file specified - use SetTarget()";
                return false;
            }

            TargetAccessor.Seek(0, SeekOrigin.Begin);

            Header = new VCDiffHeader();
            if (!Header.Write(DeltaAccessor))
            {
                ErrorMessage = Header.ErrorMessage;
                return false;
            }

            if (SourceAccessor != null)
                SourceAccessor.Seek(0, SeekOrigin.Begin);

            while (true)
            {
                TargetPos = 0;
                Window = new VCDiffWindow();
                windowEncoder = new VCDiffWindowEncoder(Window, DeltaAccessor, TargetAccessor, SourceAccessor);
                // The encoder starts at targetPos and reports how many target bytes the window
                // covered, and 0 ends the loop. For example, if the first window covered 4096
                // bytes, the next one starts at offset 4096.
                if (!windowEncoder.Create(targetPos, out TargetPos))
                {
                    ErrorMessage = windowEncoder.ErrorMessage;
                    return false;
                }
                if (TargetPos == 0)
                    break;
                targetPos += TargetPos;
                if (!Window.Write(DeltaAccessor))
                {
                    ErrorMessage = Window.ErrorMessage;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Produces the delta one piece per call into the array given to SetDelta. The first call
        /// returns the header's length, each later call the length of one window, 0 once the target
        /// is fully encoded, and -1 on error. The caller must copy the bytes out before calling
        /// again, because each window call overwrites the array from index 0.
        /// </summary>
        public long CreateChunk()
        {
            //delta generation
            ulong TargetPos;

            // First call only: checks the target and rewinds the inputs, then falls through so the
            // header step runs in the same call.
            if (ChunkStatus == ChunkStatusItem.begin)
            {
                if (TargetAccessor == null)
                {
                    ErrorMessage = "no target file specified - use SetTarget()";
                    return -1;
                }

                TargetAccessor.Seek(0, SeekOrigin.Begin);

                if (SourceAccessor != null)
                    SourceAccessor.Seek(0, SeekOrigin.Begin);

                ChunkStatus = ChunkStatusItem.header;
            }

            if (ChunkStatus == ChunkStatusItem.header)
            {
                VCDiffHeader Header;

                Header = new VCDiffHeader();
                if (!Header.Write(DeltaAccessor))
                {
                    ErrorMessage = Header.ErrorMessage;
                    return -1;
                }

                ChunkStatus = ChunkStatusItem.window;

                return (long)DeltaAccessor.GetLength();
            }
            // Each window call empties the array accessor first, so the returned length counts
            // only this window's bytes.
            if (ChunkStatus == ChunkStatusItem.window)
            {
                VCDiffWindow Window;
                VCDiffWindowEncoder windowEncoder;
                ((VCDiffArrayAccessor)DeltaAccessor).Reset();
                TargetPos = 0;
                Window = new VCDiffWindow();
                windowEncoder = new VCDiffWindowEncoder(Window, DeltaAccessor, TargetAccessor, SourceAccessor);
                if (!windowEncoder.Create(ChunkFinished, out TargetPos))
                {
                    ErrorMessage = windowEncoder.ErrorMessage;
                    return -1;
                }
                if (TargetPos == 0)
                {
                    return 0;
                }
                ChunkFinished += TargetPos;
                if (!Window.Write(DeltaAccessor))
                {
                    ErrorMessage = Window.ErrorMessage;
                    return -1;
                }

                return (long)DeltaAccessor.GetLength();
            }

            ErrorMessage = "Unknown ChunkStatus";
            return -1;
        }

        /// <summary>
        /// Reads nBuf bytes as one block and writes them out. Apply passes the temp file's full
        /// length, so one block carries all of it, and the next read, with nothing left, fails and
        /// ends the loop. For an empty file the zero-length read succeeds and the length check
        /// stops the loop; the return value is 1 in every case.
        /// </summary>
        private static ulong CopyStream(VCDiffAccessor sIn, VCDiffAccessor sOut, ulong nBuf)
        {
            byte[] Buffer = null;
            while (sIn.Read(out Buffer, nBuf))
            {
                sOut.Write(Buffer, 0, nBuf);
                if (sIn.GetLength() == 0)
                    break;
            }
            return 1;
        }
        /// <summary>
        /// begin is the first member, so a new instance starts there.
        /// </summary>
        private enum ChunkStatusItem { begin, header, window };
        private ChunkStatusItem ChunkStatus;
    }
}
