// Stand-in for the implementation assembly torneTec.DMAPortImpl, which drives the real-time hardware.
// It simulates the one target that the SDF file passed to Initialize describes, in plain "key=value"
// lines: "board=<identifier>" for each board in order, "ip=<address>" (optional) and
// "hwconfig=<hardware configuration name>" (PHS for a physical target). Each board has a
// byte-addressed memory; the values that a read finds are sent as message texts from the target's
// address through the message dispatch server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using torneTec.Common.CmnDSMessageDispatchServer2;
using torneTec.DMAPort.Interfaces;
using DMAPortException = torneTec.DMAPort.DMAPortException;

namespace torneTec.DMAPortImpl
{
    public class DMAPort : IDMAPort
    {
        private const uint ErrorNoSession = 1;
        private const uint ErrorUnknownBoard = 2;
        private const uint ErrorBoardIndex = 3;

        /// <summary>
        /// The board identifiers in SDF order; null before Initialize and after Close.
        /// </summary>
        private List<string> boards;
        private List<Dictionary<ulong, byte>> memories;
        private IPAddress ipAddress;

        public void Initialize(string SdfFilePath, List<string> PlatformIdentifierList, uint ConnectionType)
        {
            if (!File.Exists(SdfFilePath))
            {
                throw new DMAPortException("Cannot find the SDF file " + SdfFilePath);
            }

            var sdfBoards = new List<string>();
            string ip = null, hwConfigName = null;
            foreach (string line in File.ReadAllLines(SdfFilePath))
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                if (pair.Length != 2)
                {
                    continue;
                }
                switch (pair[0].Trim())
                {
                    case "board": sdfBoards.Add(pair[1].Trim()); break;
                    case "ip": ip = pair[1].Trim(); break;
                    case "hwconfig": hwConfigName = pair[1].Trim(); break;
                }
            }

            if (ip != null)
            {
                PlatformIdentifierList.Add(ip);
            }
            PlatformIdentifierList.Add(hwConfigName);

            IPAddress.TryParse(ip, out ipAddress);
            boards = sdfBoards;
            memories = sdfBoards.Select(board => new Dictionary<ulong, byte>()).ToList();
        }

        public uint GetBoardIndex(string Identifier)
        {
            CheckSession();
            int index = boards.IndexOf(Identifier);
            if (index < 0)
            {
                throw new DMAPortException("Unknown board " + Identifier, ErrorUnknownBoard);
            }
            return (uint)index;
        }

        public void Write16(uint BoardIndex, uint Address, uint Size, uint Data)
        {
            Write(BoardIndex, Address, Size, Data, 2);
        }

        public void Read16(uint BoardIndex, uint Address, uint Size, uint Data)
        {
            Read(BoardIndex, Address, Size, 2);
        }

        public void Write32(uint BoardIndex, uint Address, uint Size, uint Data)
        {
            Write(BoardIndex, Address, Size, Data, 4);
        }

        public void Read32(uint BoardIndex, uint Address, uint Size, uint Data)
        {
            Read(BoardIndex, Address, Size, 4);
        }

        public void Write64(uint BoardIndex, uint Address, uint Size, uint Data)
        {
            Write(BoardIndex, Address, Size, Data, 8);
        }

        public void Read64(uint BoardIndex, uint Address, uint Size, uint Data)
        {
            Read(BoardIndex, Address, Size, 8);
        }

        /// <summary>
        /// The target's messages reach the caller through the message dispatch server instead.
        /// </summary>
        public List<string> GetMessages()
        {
            return new List<string>();
        }

        public void Close()
        {
            boards = null;
            memories = null;
        }

        private void CheckSession()
        {
            if (boards == null)
            {
                throw new DMAPortException("No session: the port is not initialized or was closed.", ErrorNoSession);
            }
        }

        private Dictionary<ulong, byte> Memory(uint boardIndex)
        {
            CheckSession();
            if (boardIndex >= memories.Count)
            {
                throw new DMAPortException("Board index out of range: " + boardIndex, ErrorBoardIndex);
            }
            return memories[(int)boardIndex];
        }

        private void Write(uint boardIndex, uint address, uint size, uint data, int width)
        {
            Dictionary<ulong, byte> memory = Memory(boardIndex);
            for (ulong element = 0; element < size; element++)
            {
                for (int b = 0; b < width; b++)
                {
                    memory[address + element * (ulong)width + (ulong)b] = (byte)((ulong)data >> (8 * b));
                }
            }
        }

        private void Read(uint boardIndex, uint address, uint size, int width)
        {
            Dictionary<ulong, byte> memory = Memory(boardIndex);
            var texts = new string[size];
            for (ulong element = 0; element < size; element++)
            {
                ulong value = 0;
                for (int b = width - 1; b >= 0; b--)
                {
                    byte part;
                    memory.TryGetValue(address + element * (ulong)width + (ulong)b, out part);
                    value = value << 8 | part;
                }
                texts[element] = "0x" + value.ToString("X");
            }

            if (ipAddress != null)
            {
                MessageDispatcherClass.Send(ipAddress, texts);
            }
        }
    }
}
