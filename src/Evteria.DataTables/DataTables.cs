/*
 * Loads, holds and saves a set of data tables, building them from a compressed design block that
 * describes the tables, their columns and field descriptions, and filling cell values from binary
 * data. The design block comes from a controller topic read in two BinaryRequest steps, from an
 * FDT or XML file, or one table at a time from the headers of a UDT file; the same layout is
 * parsed here and encoded again by the save paths. FDT and UDT files are sequences of 512-byte
 * chunks, each a 4-byte checksum followed by 508 payload bytes, which
 * stripChecksumsFromSdFileBinaryData checks and removes before any parsing. Loading and saving
 * share m_DesignBlock, m_DesignCrc and m_udtHeaders, and which of these a load filled decides
 * which save formats are allowed afterwards. Read, Write and Update pass through to every table
 * and need a controller, and a counter guarded by lock(this) stops SetPLC from replacing the
 * controller while one of them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using System.Threading;

using Evteria.ComDriver;
using Evteria.ComDriver.Messages.DataRequest;

using Xceed.Compression.Formats;

namespace Evteria.DataTables
{
    /// <summary>
    /// Tables live in m_Tables, keyed by name and also reachable by position. The position order
    /// follows the order of tables in the design block, and the controller and FDT loaders depend
    /// on that order when they hand each table its slice of the shared part-of-project data.
    /// </summary>
    public class DataTables
    {
        #region Inner Structs

        /// <summary>
        /// Treats one byte as eight addressable bits, with index 0 the least significant. Example:
        /// starting from 0x05, this[0] reads true and this[1] reads false; setting this[1] = true
        /// gives Value 0x07, and then setting this[0] = false gives 0x06.
        /// </summary>
        internal struct ByteBits
        {
            private byte bits;
           
            public ByteBits(byte initialBitValue)
            {
                bits = initialBitValue;
            }

            public bool this[int index]
            {
                get
                {
                    return ((bits & (1 << index)) != 0x00);
                }
                set
                {
                    // Setting ORs the mask in; clearing ANDs with the mask's complement. The cast
                    // back to byte drops the upper bits of the int mask, so only the low eight
                    // bits are kept.
                    if (value == true)
                        bits |= (byte)(1 << index);
                    else
                        bits &= (byte)~(1 << index);
                }
            }
            internal byte Value  
            {
              get { return bits;}   
            }
        }

        #endregion

        #region Private Fields

        private PLC m_PLC = null;
        /// <summary>
        /// Keyed by table name, so names must be unique. This is why the UDT loader builds
        /// composite names and adds -0, -1 and so on when a name is already taken.
        /// </summary>
        private Collections.DataTablesCollections<string, Table> m_Tables = new Collections.DataTablesCollections<string, Table>();

        /// <summary>
        /// CRC of the design block, taken from the topic or the FDT data section, or computed while
        /// loading XML. IsPcTablesCrcMatchesCrcOnPlc compares it with the controller's value, and
        /// saveTablesIntoFdtFile writes it next to a stored m_DesignBlock.
        /// </summary>
        private int m_DesignCrc = 0;
        private int m_SubCommand = 0;
        /// <summary>
        /// Set true only by the constructor that takes both a file and a controller. Other code
        /// reaches it through the internal IgnoreStructure property; nothing in this class branches
        /// on it.
        /// </summary>
        private bool m_IgnoreStructure = false;
        /// <summary>
        /// Becomes true during a UDT load when the file holds more than one header chunk, or when a
        /// header's row count differs from the row count in its design. IsReadOnly exposes it.
        /// </summary>
        private bool readOnly = false;
        /// <summary>
        /// Static, so the compression library's license key is assigned once when the type is first
        /// initialized. The constructors create a new licenser only if this field is null.
        /// </summary>
        private static ComponentsLicenser m_Licenser = new ComponentsLicenser();
        /// <summary>
        /// Holds the raw 508-byte header payload of each table loaded from a UDT file, so the UDT
        /// writer can write it back unchanged. A non-empty dictionary marks the set as coming from
        /// UDT: UDT save requires it, while FDT and XML save refuse to run.
        /// </summary>
        private Dictionary<Table, byte[]> m_udtHeaders = new Dictionary<Table, byte[]>();
        /// <summary>
        /// Compressed design block kept from a controller, FDT or XML load. A UDT load leaves it
        /// empty; FDT save then builds a new block from the tables, and XML save refuses to run.
        /// </summary>
        private byte[] m_DesignBlock = new byte[0];
        /// <summary>
        /// Number of Read, Write or Update calls now running. It is changed only inside lock(this),
        /// and SetPLC refuses to replace the controller while it is above zero.
        /// </summary>
        private int _readWriteActionsCounter;

        internal bool IsExecutingReadWrite
        {
          get { return (this._readWriteActionsCounter > 0);    }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Reads the topic, splits it into the design CRC, the part-of-project block and the
        /// compressed design block, and builds the tables from the design. Unless StructureOnly is
        /// requested, each table is then filled twice. First every cell gets the value read from
        /// controller RAM. Then the part-of-project columns are overwritten with the table's slice
        /// of the part-of-project block. Failures are rethrown as DataTablesExceptions, whose code
        /// tells a failed structure read apart from a failure to build or fill the tables.
        /// </summary>
        public DataTables(PLC plc, DataTablesReadOptions readOptions)
        {
            //check invalid input
            if (plc == null)
            {
                throw new DataTablesExceptions("PLC cannot be null", DataTablesExceptions.DataTablesException.InvalidPlcObject);
            }
            if (m_Licenser == null)
                m_Licenser = new ComponentsLicenser();

            m_PLC = plc;
            m_IgnoreStructure = false;
            PLCFactory.ActivationService("Evteria");

            byte[] compressedDesignBlock;
            byte[] partOfProjectBlock;
            byte[] topicBlock;
            int designCrc;

            bool success;
            try
            {
                // An empty controller response is reported through success and not by an
                // exception, so the catch here only sees failures raised by the controller call
                // itself.
                readTopicBlock(out topicBlock, out success); 
            }
            catch (Exception ex)
            {
                throw new DataTablesExceptions("Failed reading DataTables structure from PLC. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.ReadTablesStructuresFailed);
            }

            if (!success)
            {
                throw new DataTablesExceptions("Failed reading DataTables structure from PLC", DataTablesExceptions.DataTablesException.ReadTablesStructuresFailed);
            }
            try
            {
                // The split checks the stored sizes against the topic length and throws
                // InvalidDataException when they do not fit; that becomes
                // ReadTablesStructuresFailed here.
                splitBlocksFromDownloadTopic(topicBlock, out compressedDesignBlock, out partOfProjectBlock, out designCrc);
                m_DesignCrc = designCrc;
            }
            catch
            {
                throw new DataTablesExceptions("Failed reading DataTables structure from PLC", DataTablesExceptions.DataTablesException.ReadTablesStructuresFailed);
            }

            // Both branches build the tables the same way; only the else branch also loads cell
            // values.
            if (readOptions == DataTablesReadOptions.StructureOnly)
            {
                try
                {
                    createTablesColFromDesignBlock(compressedDesignBlock);
                }
                catch (Exception ex)
                {
                    throw new DataTablesExceptions("Failed creating DataTables from design block. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.UnexpectedError);
                }
            }
            else
            {
                try
                {
                    createTablesColFromDesignBlock(compressedDesignBlock);
                }
                catch (Exception ex)
                {
                    throw new DataTablesExceptions("Failed creating DataTables from design block. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.UnexpectedError);
                }

                try
                {
                    // dataOffset walks through the part-of-project block. Each table with
                    // part-of-project columns takes exactly Size(true) bytes, in the order of
                    // Tables. Example: tables needing 40, 0 and 12 bytes take bytes 0-39, nothing,
                    // then bytes 40-51.
                    int dataOffset = 0;
                    for (int i = 0; i < Tables.Count(); i++)
                    {
                        Table tbl = Tables[i];
                        // Passes the table's position and the rectangle from row 0, column 0 to
                        // the last row and column, so the whole table is read from controller RAM
                        // in one call.
                        byte[] defualtRetainData = tbl.ReadRamCellsRectangle(i, 0, 0,
                                                                             (tbl.Rows.Count() - 1),
                                                                             (tbl.Columns.Count() - 1));
						// The false flag fills the non-part-of-project cells from the RAM image.
						// The later call with true is paired with Size(true) data, so it replaces
						// the part-of-project cells with the retained values.
						tbl.FillCellsFromBinaryData(defualtRetainData, 0, 0,  
                                                                         (tbl.Rows.Count() - 1),
                                                                         (tbl.Columns.Count() - 1), false, false);
                        int tableRetainsSize = tbl.Size(true);

                        if (tableRetainsSize > 0)
                        {
                            byte[] retainData = new byte[tableRetainsSize];
                            // If the part-of-project block is shorter than the tables need,
                            // Array.Copy throws, and the catch below reports it as
                            // UnexpectedError.
                            Array.Copy(partOfProjectBlock, dataOffset, retainData, 0, tableRetainsSize);
                            tbl.FillCellsFromBinaryData(retainData, 0, 0,
                                                                         (tbl.Rows.Count() - 1),
                                                                         (tbl.Columns.Count() - 1), true, false);
                            dataOffset += tableRetainsSize;
						}
                    }
                }
                catch (Exception ex)
                {
                    throw new DataTablesExceptions("Failed reading DataTables values from PLC. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.UnexpectedError); 
                }
            }

            // Finish
            m_DesignBlock = compressedDesignBlock;
        }

        /// <summary>
        /// Loads from a file with no controller, so Read, Write and Update throw until SetPLC is
        /// called. A FileType value that matches no case loads nothing and leaves Tables empty.
        /// </summary>
        public DataTables(string filePath, FileType fileType )
        {
            if (m_Licenser == null)
                m_Licenser = new ComponentsLicenser();
            m_IgnoreStructure = false;
            switch (fileType) 
            {
                case FileType.FDT:  loadTablesFromFdtFile(filePath);
                break;
                case FileType.UDT:  loadTablesFromUdtFile(filePath);
                break;
                case FileType.XML:  loadTablesFromXmlFile(filePath);
                    break;
            }
            PLCFactory.ActivationService("Evteria");
        }

        /// <summary>
        /// Same loading as the controller-less file constructor, but also keeps the given
        /// controller, assigned after the file is parsed, and marks IgnoreStructure.
        /// </summary>
        public DataTables(string filePath, FileType fileType, PLC plc)
        {
            if (m_Licenser == null)
                m_Licenser = new ComponentsLicenser();
            m_IgnoreStructure = true;
            switch (fileType)
            {
                case FileType.FDT: loadTablesFromFdtFile(filePath);
                    break;
                case FileType.UDT: loadTablesFromUdtFile(filePath);
                    break;
                case FileType.XML: loadTablesFromXmlFile(filePath);
                    break;
            }
            PLCFactory.ActivationService("Evteria");
            m_PLC = plc;
        }

#endregion

        #region Public Methods

        /// <summary>
        /// Chooses the writer by format, and each writer checks where the tables came from. UDT
        /// needs tables loaded from a UDT file, FDT and XML refuse UDT-sourced tables, and XML also
        /// needs a stored design block. An unmatched FileType writes nothing.
        /// </summary>
        public void Save(string filePath, FileType fileType)
        {
            switch (fileType)
            {
                case FileType.FDT:      saveTablesIntoFdtFile(filePath);
                     break;
                case FileType.UDT:      saveTablesIntoUdtFile(filePath);
                     break;
                case FileType.XML:      saveTablesIntoXmlFile(filePath);
                     break;
            }
        }

        public void SaveToUDT(string filePath)
        {
            saveTablesIntoUdtFile(filePath);
        }

        public Collections.DataTablesCollections<string, Table> Tables
        {
            get { return this.m_Tables; }
        }

        internal PLC Plc
        {
            get { return m_PLC; }
        }

        /// <summary>
        /// Uses the same lock as the counter updates, so the check and the assignment cannot
        /// overlap with a Read, Write or Update starting or ending. Passing null is accepted and
        /// makes those three methods throw until a controller is set again.
        /// </summary>
        public void SetPLC(PLC plc)
        {
          lock (this)
          {
            if (this.IsExecutingReadWrite)
                throw new DataTablesExceptions("You cannot set a PLC while a Read/Write/Update action is in progress", DataTablesExceptions.DataTablesException.AccessDenied);
            m_PLC = plc;
          }
        }

        public int SubCommand
        {
            get { return m_SubCommand; }
            set { m_SubCommand = value; }
        }

        public bool IsReadOnly
        {
            get { return readOnly; }
        }

        internal bool IgnoreStructure
        {
            get { return m_IgnoreStructure; }
            set { m_IgnoreStructure = value; }
        }

        /// <summary>
        /// Exposes the same counter that Read, Write and Update change inside lock(this); setting
        /// it directly changes what IsExecutingReadWrite and SetPLC see.
        /// </summary>
        internal int ReadWriteActionsCounter
        {
            get { return _readWriteActionsCounter; }
            set { _readWriteActionsCounter = value; }
        }

        /// <summary>
        /// The counter is raised before the null check so the decrement in finally always balances
        /// it, even when the check throws. Tables are read one after another, and an exception from
        /// one table stops the rest.
        /// </summary>
        public void Read()
        {
            lock (this) ++_readWriteActionsCounter;

            try
            {
                if (m_PLC==null)
                    throw new DataTablesExceptions("Operation is not valid for tables taken from a file, since a PLC connection is not present. Please set a PLC.", DataTablesExceptions.DataTablesException.OperantionNotValid);

                foreach (Table tbl in m_Tables)
                {
                    tbl.Read();
                }
            }
            finally
            {
                lock (this) --_readWriteActionsCounter;   
            }
        }

        /// <summary>
        /// Same counter handling as Read; each table's Write is called in collection order, and the
        /// first exception ends the loop.
        /// </summary>
        public void Write()
        {
            lock (this) ++_readWriteActionsCounter;

            try
            {
                if (m_PLC == null)
                    throw new DataTablesExceptions("Operation is not valid for tables taken from a file, since a PLC connection is not present. Please set a PLC.", DataTablesExceptions.DataTablesException.OperantionNotValid);

                foreach (Table tbl in m_Tables)
                {
                    tbl.Write();
                }
            }
            finally
            {
                lock (this) --_readWriteActionsCounter;   
            }
        }

        /// <summary>
        /// Same counter handling as Read and Write, calling each table's Update in collection
        /// order.
        /// </summary>
        public void Update()
        {
            lock (this) ++_readWriteActionsCounter;

            try
            {
                if (m_PLC == null)
                    throw new DataTablesExceptions("Operation is not valid for tables taken from a file, since a PLC connection is not present. Please set a PLC.", DataTablesExceptions.DataTablesException.OperantionNotValid);

                foreach (Table tbl in m_Tables)
                {
                    tbl.Update();
                }
            }
            finally
            {
                lock (this) --_readWriteActionsCounter;   
            }
        }
        #endregion

        #region Statics...

        /// <summary>
        /// Decompresses a stored block. On an IOException it drops the final byte and tries once
        /// more. This handles the zero pad byte that createDesignBlockFromTablesCol and
        /// loadTablesFromXmlFile add to odd-length compressed output, since the decompressor may
        /// reject that byte. A second failure propagates, and so does any exception other than
        /// IOException.
        /// </summary>
        internal static byte[] UnCompressDataSafe(byte[] src)
        {
            byte[] retByteArray;
            try
            {
                retByteArray = UnCompressData(src);
            }
            catch (System.IO.IOException)
            {
                retByteArray = (src.Take(src.Length - 1)).ToArray();
                retByteArray = UnCompressData(retByteArray);
            }
            return retByteArray;
        }
        internal static byte[] UnCompressData(byte[] src)
        {
            return XceedCompressedStreamEx.Decompress(src);
        }
        /// <summary>
        /// The result can have an odd length; every caller that stores a block pads it to an even
        /// length.
        /// </summary>
        internal static byte[] CompressData(byte[] src)
        {
            return XceedCompressedStreamEx.Compress(src);
        }
        /// <summary>
        /// CRC-32 over the whole array, seeded with 0, through the compression library's checksum
        /// helper. It is used for design blocks; file chunks use the 24-bit word sum in
        /// calcChecksum.
        /// </summary>
        internal static int CalcCrc(byte[] src)
        {
            return ChecksumStream.CalculateCrc32(src, 0, src.Length, 0);
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Reads the topic again and compares its first four bytes, the design CRC, with
        /// m_DesignCrc. When the controller returns nothing, topicBlock stays ten zero bytes, so
        /// the CRC read is 0 and the result depends only on whether m_DesignCrc is also 0.
        /// </summary>
        internal bool IsPcTablesCrcMatchesCrcOnPlc()
        {
            byte[] topicBlock;
            bool success;
            readTopicBlock(out topicBlock, out success);

            int plcDesignCrc = BitConverter.ToInt32(topicBlock, 0);
            if (plcDesignCrc == m_DesignCrc)
                return true;
            return false;
        }

        /// <summary>
        /// Gives the table's position in Tables by looking up its name, the position the controller
        /// and FDT paths use for slicing data.
        /// </summary>
        internal int GetTableIndex(Table table)
        {
            return m_Tables.IndexOfKey(table.Name);
        }
        #endregion
        
        #region Private Methods

        /// <summary>
        /// Reads the topic in two requests. The first reads the 16-byte preamble at address 0,
        /// where bytes 4-7 give the total topic size including the preamble. The second reads the
        /// rest from address 16. The returned block leaves the preamble out, so it starts with the
        /// design CRC, followed by the part-of-project size and the design size that
        /// splitBlocksFromDownloadTopic expects.
        /// </summary>
        private void readTopicBlock(out byte[] topicBlock, out bool success)
        {
            byte[] binaryResponse;
            List<byte> retByteArray = new List<byte>();
            topicBlock = new byte[10];
            success = false;
            int maxSizeToRead = 0;
            int elementCount = 0;
            //Read the total size of the packet
            BinaryRequest binaryRequest = new BinaryRequest();
            binaryRequest.Address = 0;
            binaryRequest.CommandCode = BinaryRequest.BinaryCommands.UploadBlock; /*READ BINARY/TEXT DATA FROM OPLC command*/
            // Sixteen elements with 2-byte chunk alignment fetch exactly the fixed preamble.
            binaryRequest.ElementsCount = 16;
            binaryRequest.ChunkSizeAlignment = 2;
            ReadWriteRequest[] readWriteRequest = new ReadWriteRequest[] { binaryRequest };
            this.m_PLC.ReadWrite(ref readWriteRequest);
            binaryResponse = binaryRequest.IncomingBuffer;
            // An empty reply is not an error here: the caller sees success false and a ten-byte
            // zero block.
            if (binaryResponse.Length == 0)
            {
                topicBlock = new byte[10];
                success = false;
                return;
            }
            maxSizeToRead = BitConverter.ToInt32(binaryResponse, 4);
            // A total of 16 means nothing follows the preamble. Twelve zero bytes are returned,
            // which split into CRC 0 and two zero sizes, so an empty design block and no tables.
            if (maxSizeToRead == 16)
            {
                // We got empty topic! (design CRC, part of project size and design size all 0)
                topicBlock = new byte[12];
                success = true;
                return;
            }
            // Example: a total of 1040 gives elementCount 1024, read starting at address 16.
            elementCount = maxSizeToRead - 16;
            //Read the whole packet
            binaryRequest.Address = 16;
            // The request object is reused, so Address, count and key must be reset before the
            // second call; the array given to ReadWrite still refers to this same object.
            binaryRequest.ElementsCount = elementCount;
            binaryRequest.MessageKey = 0;
            binaryRequest.SubCommand = 7; // Users Topic upload
            this.m_PLC.ReadWrite(ref readWriteRequest);
            retByteArray.AddRange(binaryRequest.IncomingBuffer);
            
            topicBlock = retByteArray.ToArray();
            success = true;
        }
        
        /// <summary>
        /// Splits a topic or FDT data section laid out as design CRC (bytes 0-3), part-of-project
        /// size (4-7), design size (8-11), then the part-of-project bytes and the design bytes back
        /// to back from offset 12.
        /// </summary>
        private void splitBlocksFromDownloadTopic(byte[] topicBlock, out byte[] designBlock, out byte[] partOfProjectBlock, out int designCRC)
        {
            int ppSize;    //Part of project block size
            int dbSize;    //Design Block size
         
            ppSize = BitConverter.ToInt32(topicBlock, 4);
            dbSize = BitConverter.ToInt32(topicBlock, 8);
            designCRC = BitConverter.ToInt32(topicBlock, 0);
            // The sum is done in long so two large sizes cannot overflow int and pass the check.
            // Example: ppSize 40 and dbSize 300 need a topic of at least 12 + 40 + 300 = 352
            // bytes; anything shorter throws.
            if (ppSize < 0 || dbSize < 0 || 12L + ppSize + dbSize > topicBlock.Length)
                throw new InvalidDataException("Block sizes exceed the length of the topic data");
            partOfProjectBlock = new byte[ppSize];
            if (ppSize > 0)
                Array.Copy(topicBlock, 12, partOfProjectBlock, 0, ppSize);
            designBlock = new byte[dbSize];
            Array.Copy(topicBlock, 12 + ppSize, designBlock, 0, dbSize);
        }


        /// <summary>
        /// Parses a compressed design block and adds one Table per described table that has at
        /// least one supported column. All names come from one NUL-separated list read in fixed
        /// order: the table name, then for each column its name followed by its field descriptions.
        /// Every branch below must therefore use up exactly the words its column owns, or every
        /// later name shifts. An empty block means an empty topic and adds nothing.
        /// </summary>
        private void createTablesColFromDesignBlock(byte[] designBlock)
        {
            if (designBlock.Length == 0)
                return; // empty topic: no tables
            byte[] uncompressedByteArray = UnCompressDataSafe(designBlock);
            // Uncompressed header: byte 0 table count, bytes 1-2 offset of the names section,
            // bytes 3-4 size of the names, bytes 5-8 the design CRC, with the table directory from
            // byte 10.
            int tablesCount = uncompressedByteArray[0];
            int nameOffset = BitConverter.ToUInt16(uncompressedByteArray, 1);
            int namesSize = BitConverter.ToUInt16(uncompressedByteArray, 3);
            byte[] namesByteArray = new byte[namesSize];
            
            //Copy names array
            string[] words;
            // A marker byte 1 at the names offset means Encoding.Default text follows it; any
            // other value means the names start right at the offset as UTF-16.
            if (uncompressedByteArray[nameOffset] == 1)
            {
                Array.Copy(uncompressedByteArray, nameOffset + 1, namesByteArray, 0, namesSize);
                string txt = Encoding.Default.GetString(namesByteArray);
                words = txt.Split('\0');
            }
            else
            {
                Array.Copy(uncompressedByteArray, nameOffset, namesByteArray, 0, namesSize);
                string txt = Encoding.Unicode.GetString(namesByteArray);
                words = txt.Split('\0');
            }

            int currWordIdx = 0;
            // Each table has a 4-byte directory entry from byte 10: a 2-byte offset and a 2-byte
            // length of its table info. Example: table 3's entry sits at bytes 18-21.
            int currentOffset = 10;
            // Iterate Tables
            for (int i = 1; i <= tablesCount; i++)
            {
                //Get Table Info offset and size
                int tableInfoOffset = BitConverter.ToUInt16(uncompressedByteArray, currentOffset);
                currentOffset += 2;
                int tableInfoSize = BitConverter.ToUInt16(uncompressedByteArray, currentOffset);
                currentOffset += 2;
                byte[] tableByteArray = new byte[tableInfoSize];
                Array.Copy(uncompressedByteArray, tableInfoOffset, tableByteArray, 0, tableByteArray.Length);
                
                Table currentTable = new Table(this);
                // Table info: column count, table key and row count, 2 bytes each, then one
                // 26-byte record per column from offset 6.
                int columnsCount = BitConverter.ToUInt16(tableByteArray, 0);
                int tableKey = BitConverter.ToUInt16(tableByteArray, 2);
                int rowsCount = BitConverter.ToUInt16(tableByteArray, 4);
                currentTable.Key = tableKey;
                currentTable.Name = words[currWordIdx];
                currWordIdx++;
                // Iterate columns
                int colInfoOffset = 6;
                for (int j = 1; j <= columnsCount; j++)
                {
                    // Column record: bytes 2-3 field type, 4-5 size, 6-7 field count, 8-9 key,
                    // 10-11 string maximum length, 12 read-only flag, 13 part-of-project flag, 14
                    // format view, 18-21 minimum and 22-25 maximum.
                    byte[] columnByteArray = new byte[26];
                    Array.Copy(tableByteArray, colInfoOffset, columnByteArray, 0, columnByteArray.Length);
                    colInfoOffset += 26;
                    FieldType colFieldType = (FieldType)BitConverter.ToUInt16(columnByteArray, 2);
                    Evteria.DataTables.Columns.Column column;
                    switch (colFieldType)
                    {
                        case (FieldType.Boolean):
                            column = new Evteria.DataTables.Columns.ColumnBoolean(currentTable, (j - 1));
                            break;
                        case (FieldType.Int16):
                        case (FieldType.Int32):
                        case (FieldType.UInt32):
                        case (FieldType.Byte):
                        case (FieldType.UInt16):
                            column = new Evteria.DataTables.Columns.ColumnNumeric(currentTable, (j - 1));
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).FormatView = (FormatView)columnByteArray[14];
                            // UInt32 columns read the limits as unsigned so values above
                            // Int32.MaxValue keep their meaning; the other numeric types read them
                            // as signed.
                            if (colFieldType != FieldType.UInt32)
                            {
                                int colMinValue = BitConverter.ToInt32(columnByteArray, 18);
                                int colMaxValue = BitConverter.ToInt32(columnByteArray, 22);
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Min = colMinValue;
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Max = colMaxValue;
                            }
                            else
                            {
                                uint colMinValue = BitConverter.ToUInt32(columnByteArray, 18);
                                uint colMaxValue = BitConverter.ToUInt32(columnByteArray, 22);
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Min = colMinValue;
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Max = colMaxValue;
                            }
                            break;
                        case (FieldType.Float):
                            column = new Evteria.DataTables.Columns.ColumnFloat(currentTable, (j - 1));
                            break;
                        case (FieldType.String):
                            column = new Evteria.DataTables.Columns.ColumnString(currentTable, (j - 1));
                            int maxLength = BitConverter.ToUInt16(columnByteArray, 10);
                            ((Evteria.DataTables.Columns.ColumnString)column).MaxLength = maxLength;
                            break;
                        case (FieldType.Timer):
                            column = new Evteria.DataTables.Columns.ColumnTimer(currentTable, (j - 1));
                            break;
                        // Address-type columns become plain numeric columns shown in decimal with
                        // minimum and maximum 0; the format and limits stored in the record are
                        // not used.
                        case (FieldType.AddressOfMI):
                        case (FieldType.AddressOfML):
                        case (FieldType.AddressOfSI):
                        case (FieldType.AddressOfSL):
                        case (FieldType.AddressOfMB):
                        case (FieldType.AddressOfInput):
                        case (FieldType.AddressOfOutput):
                        case (FieldType.AddressOfDW):
                        case (FieldType.AddressOfSDW):
                        case (FieldType.AddressOfTimer):
                        case (FieldType.AddressOfXB):
                        case (FieldType.AddressOfXI):
                        case (FieldType.AddressOfXL):
                        case (FieldType.AddressOfXDW):
                            column = new Evteria.DataTables.Columns.ColumnNumeric(currentTable, (j - 1));
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).FormatView = FormatView.Decimal;
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).Min = 0;
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).Max = 0;
                            break;
                        default:
                            column = null;
                            break;
                    }
                    if (column != null)
                    {
                        int fieldsCount = BitConverter.ToUInt16(columnByteArray, 6);
                        int colKey = BitConverter.ToUInt16(columnByteArray, 8);
                        column.Key = colKey;
                        column.ReadOnly = Convert.ToBoolean(columnByteArray[12]);
                        column.PartOfProject = Convert.ToBoolean(columnByteArray[13]);
                        column.Name = words[currWordIdx];
                        column.Type = colFieldType;
                        currWordIdx++;
                        // A string column keeps only its first description, but the word index
                        // still moves by the stored field count so later names stay aligned.
                        // Example: with fieldsCount 3 the description word and the two words after
                        // it are used up.
                        if (colFieldType == FieldType.String)
                        {
                            column.InitFieldsDescriptionsArray(1);
                            column.SetFieldDescription(0, words[currWordIdx]);
                            currWordIdx += fieldsCount;
                        }
                        else if (fieldsCount > 0)
                        {
                            column.InitFieldsDescriptionsArray(fieldsCount);
                            for (int fieldIndex = 0; fieldIndex < fieldsCount; fieldIndex++)
                            {
                                column.SetFieldDescription(fieldIndex, words[currWordIdx]);
                                currWordIdx++;
                            }
                        }
                        currentTable.Columns.Add(column.Name, column);
                    }
                    else
                    {
                        // An unsupported type still uses up its name and its description words;
                        // without this, every later column and table would get the wrong name.
                        currWordIdx++;
                        int fieldsCount = BitConverter.ToUInt16(columnByteArray, 6);
                        currWordIdx += fieldsCount;
                    }
                }
                //Add Table to collection
                if (currentTable.Columns.Count() > 0)
                    Tables.Add(currentTable.Name, currentTable);

                //Set Rows
                for (int rowIndex = 0; rowIndex < rowsCount; rowIndex++)
                {
                    // Cells are created row by row, one per column in each row, and each cell gets
                    // one Field per field of its column.
                    for (int colIndex = 0; colIndex < currentTable.Columns.Count(); colIndex++)
                    {
                        Cell tableCell = new Cell(currentTable.Columns[colIndex]);
                        currentTable.Cells.Add(tableCell);
                        for (int fieldIdx = 0; fieldIdx < currentTable.Columns[colIndex].FieldsCount; fieldIdx++)
                        {
                            Field fld = new Field(tableCell, fieldIdx);
                            tableCell.Fields.Add(fld);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Encodes the current Tables in the layout createTablesColFromDesignBlock reads, returns
        /// it compressed and padded to an even length, and gives back the CRC through crc. Names go
        /// out as Encoding.Default text behind a marker byte 1.
        /// </summary>
        private byte[] createDesignBlockFromTablesCol(out int crc)
        {
            List<byte> retByteArray = new List<byte>();
            int tableInfoOffset;
            int currentOffset;
            byte[] tempByteArray;
            string tablesNames = "";
            // Header placeholder: 10 fixed bytes plus a 4-byte directory entry per table, filled
            // in once sizes are known. Example: 3 tables reserve 22 bytes, so the first table info
            // starts at offset 22.
            tempByteArray = new byte[Tables.Count() * 4 + 10];
            tempByteArray[0] = (byte)Tables.Count();
            retByteArray.AddRange(tempByteArray);
            tableInfoOffset = 10;
            currentOffset = (Tables.Count() * 4) + 10;
            foreach (Table tbl in Tables)
            {
                List<byte> tableByteArray = new List<byte>();
                tableByteArray.AddRange(BitConverter.GetBytes((short)tbl.Columns.Count()));
                tableByteArray.AddRange(BitConverter.GetBytes((short)tbl.Key));
                tableByteArray.AddRange(BitConverter.GetBytes((short)tbl.Rows.Count()));
                tablesNames += tbl.Name + '\0';
                foreach (Evteria.DataTables.Columns.Column col in tbl.Columns)
                {
                    List<byte> columnsByteArray = new List<byte>();
                    // Record bytes 0-1 are left zero; type, size, field count and key follow at 2,
                    // 4, 6 and 8.
                    columnsByteArray.AddRange(new byte[2]);
                    columnsByteArray.AddRange(BitConverter.GetBytes((short)col.Type));
                    columnsByteArray.AddRange(BitConverter.GetBytes((short)col.Size()));
                    columnsByteArray.AddRange(BitConverter.GetBytes((short)col.FieldsCount));
                    columnsByteArray.AddRange(BitConverter.GetBytes((short)col.Key));
                    if (col is Evteria.DataTables.Columns.ColumnString)
                    {
                        Evteria.DataTables.Columns.ColumnString strCol = col as Evteria.DataTables.Columns.ColumnString;
                        columnsByteArray.AddRange(BitConverter.GetBytes((short)strCol.MaxLength));
                    }
                    else
                    {
                        columnsByteArray.AddRange(BitConverter.GetBytes((short)0));
                    }
                    columnsByteArray.Add((byte)((col.ReadOnly) ? 1 : 0));
                    columnsByteArray.Add((byte)((col.PartOfProject) ? 1 : 0));
                    if (col is Evteria.DataTables.Columns.ColumnNumeric)
                    {
                        Evteria.DataTables.Columns.ColumnNumeric numCol = (col as Evteria.DataTables.Columns.ColumnNumeric);
                        columnsByteArray.AddRange(BitConverter.GetBytes((short)numCol.FormatView));
                        columnsByteArray.AddRange(new byte[2]); // Stam
                        tempByteArray = new byte[8];
                        Array.Copy(BitConverter.GetBytes(numCol.Min), 0, tempByteArray, 0, 4);
                        Array.Copy(BitConverter.GetBytes(numCol.Max), 0, tempByteArray, 4, 4);
                        columnsByteArray.AddRange(tempByteArray);
                    }
                    else
                    {
                        // Non-numeric columns write format view 1 as a 4-byte int covering bytes
                        // 14-17, then zero minimum and maximum, which keeps the record at 26
                        // bytes.
                        columnsByteArray.AddRange(BitConverter.GetBytes(1));    //Format view
                        columnsByteArray.AddRange(BitConverter.GetBytes(0));    //Min value
                        columnsByteArray.AddRange(BitConverter.GetBytes(0));    //Max value
                    }
                    tablesNames += col.Name + '\0';
                    if (col.FieldsCount > 0)
                    {
                        for (int i = 0; i < col.FieldsCount; i++)
                        {
                            tablesNames = tablesNames + col.GetFieldDescription(i) + '\0';
                        }
                    }
                    tableByteArray.AddRange(columnsByteArray);
                }
                retByteArray.AddRange(tableByteArray);
                // Offset and length are stored low byte first, so each must stay below 65536 for
                // the reader to find the table.
                retByteArray[tableInfoOffset] = (byte)(currentOffset % 256);
                retByteArray[tableInfoOffset + 1] = (byte)(currentOffset / 256);
                retByteArray[tableInfoOffset + 2] = (byte)(tableByteArray.Count() % 256);
                retByteArray[tableInfoOffset + 3] = (byte)(tableByteArray.Count() / 256);
                tableInfoOffset += 4;
                currentOffset += tableByteArray.Count();
            }
            
            // The CRC covers the header and table infos while bytes 1-8 are still zero and before
            // the names are added. loadTablesFromXmlFile computes it at the same stage, so the CRC
            // depends only on the structural bytes.
            int crc32 = CalcCrc(retByteArray.ToArray());
            crc = crc32;
            
            // Removing four bytes and inserting four puts the CRC into bytes 5-8 without changing
            // the list length or any later offset.
            retByteArray.RemoveRange(5, 4);
            retByteArray.InsertRange(5, BitConverter.GetBytes(crc32));

            // currentOffset now points just past the last table info, which is where the names
            // section begins.
            retByteArray[1] = (byte)(currentOffset % 256);
            retByteArray[2] = (byte)(currentOffset / 256);
            retByteArray[3] = (byte)(tablesNames.Length % 256);
            retByteArray[4] = (byte)(tablesNames.Length / 256);

            retByteArray.Add(1);
            tempByteArray = Encoding.Default.GetBytes(tablesNames);
            retByteArray.AddRange(tempByteArray);
            tempByteArray = CompressData(retByteArray.ToArray());
            // Odd compressed output gets one zero byte. Example: 301 bytes become 302.
            // UnCompressDataSafe handles the extra byte when the block is read back.
            if (tempByteArray.Length % 2 != 0)
            {
                retByteArray.Clear();
                retByteArray.AddRange(tempByteArray);
                retByteArray.Add(0);                           
                return retByteArray.ToArray();
            }
            return tempByteArray;
        }

        /// <summary>
        /// Rebuilds tables from a UDT file. After the checksums are removed, the payload is read in
        /// 508-byte pieces, one per original chunk. A piece recognised as a header restores a table
        /// from its embedded design, gives it a composite name, and either registers it or adds
        /// rows to an earlier table with the same identity. Other pieces are collected as cell data
        /// for the table named by the latest header, and all buffers are decoded into cells at the
        /// end.
        /// </summary>
        private void loadTablesFromUdtFile(string filepath)
        {
            byte[] udtBinData;
            byte version;
            UInt32 uniqueNum = 0;
            int designCrc = 0;
            int numOfRows = 0;
            string keyStr = "";
            string uniqueNumStr = "";
            byte[] udtHeader = new byte[0];
            string tableName = "";
            int loadedChunkGroups = 0;
            bool equalCRC = true;
            int unfinishedTableSize = 0;

            Dictionary<string, List<byte>> tablesBuffers = new Dictionary<string, List<byte>>();
            Dictionary<string, UdtTableInformation> udtTablesInfo = new Dictionary<string, UdtTableInformation>();

            byte[] udtDesignBlock = null;
            byte[] unCheckssummizedArray = new byte[16];
            // Read All Tables binary data
            try
            {
               udtBinData = File.ReadAllBytes(filepath);
            }
            catch (Exception ex)
            {
                throw new DataTablesExceptions("Could not open file: '" + filepath + "' Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.FileIOException);
            }
            // A UDT file must be made of whole 512-byte chunks; any other length, including an
            // empty file, is rejected before checksums are checked.
            if ((udtBinData == null)
                || (udtBinData.Length < 512)
                || (udtBinData.Length % 512 != 0))
            {
                throw new DataTablesExceptions("File could not be opened. This may be because:\r\n-    The .udt file is corrupted\r\n-    The file you are trying to open is not a .udt\r\n", DataTablesExceptions.DataTablesException.CorruptedFile);   
            }
            // Move through chunks
            // If header - Check to see whether we need to create a new table or to add to an existing table
            // Add data to cells
            // Chunks can be added to the previously not finished table    

            List<byte> unchecksummedListByte = new List<byte>();
            try
            {
                unchecksummedListByte.AddRange(stripChecksumsFromSdFileBinaryData(udtBinData));
            }
            catch
            {
                throw new DataTablesExceptions("File could not be opened. This may be because:\r\n-    The .udt file is corrupted\r\n-    The file you are trying to open is not a .udt\r\n", DataTablesExceptions.DataTablesException.CorruptedFile);   
            }

            byte[] unchecksummedArrayByte = unchecksummedListByte.ToArray();
            int currentIndex = 0;
            while (currentIndex < unchecksummedArrayByte.Length)
            {
                // The stripped length is always a multiple of 508, so each piece here is a full
                // chunk payload.
                int sizeToCopy = Math.Min(unchecksummedArrayByte.Length - currentIndex, 508);          
                byte[] unChecksummizedChunk = new byte[sizeToCopy];

                Array.Copy(unchecksummedArrayByte, currentIndex, unChecksummizedChunk, 0, sizeToCopy);

                if (prvIsHeaderChunk(unChecksummizedChunk))
                {
                    loadedChunkGroups++;
                    // A second header means the file holds more than one chunk group, so the
                    // loaded set is marked read-only.
                    if (loadedChunkGroups > 1)
                        readOnly = true;

                    // The whole payload is kept as this table's header so saveTablesIntoUdtFile
                    // can write it back unchanged.
                    udtHeader = unChecksummizedChunk;
                    // Header payload: byte 0 version, bytes 4-7 unique number, 8-11 timestamp,
                    // 12-13 compressed design size, then the design from byte 14.
                    version = unChecksummizedChunk[0];
                    int dataPos = 4;
                    uniqueNum = BitConverter.ToUInt32(unChecksummizedChunk, dataPos);
                    dataPos = dataPos + 4;

                    BitConverter.ToUInt32(unChecksummizedChunk, dataPos);   //timestamp
                    dataPos += 4;
                    int designSize = BitConverter.ToInt16(unChecksummizedChunk, dataPos);
                    dataPos = dataPos + 2;
                    int designBlockStart = dataPos;
                    // A design size outside 1-511 skips the whole parse and leaves tableName as it
                    // was, so the chunks that follow keep going to the previous table.
                    if (designSize > 0 && designSize < 512)
                    {
                        dataPos = dataPos + designSize;
                        // After the design come a 4-byte design CRC, 2 unread bytes, a 2-byte row
                        // count, a 4-byte exact size, 12 unread bytes and a 2-byte format version.
                        designCrc = BitConverter.ToInt32(unChecksummizedChunk, dataPos);
                        dataPos = dataPos + 4;
                        BitConverter.ToInt16(unChecksummizedChunk, dataPos); //unk 
                        dataPos = dataPos + 2;
                        numOfRows = BitConverter.ToInt16(unChecksummizedChunk, dataPos);
                        dataPos = dataPos + 2;
                        unfinishedTableSize = numOfRows;

                        BitConverter.ToInt32(unChecksummizedChunk, dataPos);  //exactDataSize
                        dataPos += 4;

                        dataPos = dataPos + 12; //unk
                        short formatVer = BitConverter.ToInt16(unChecksummizedChunk, dataPos);
                        // The format version's bit value 4 decides how the key below is shown:
                        // clear gives hex digits, set gives text. The name equalCRC is used as it
                        // stands.
                        if ((formatVer & 4) == 4)
                        {
                            equalCRC = false;
                        }
                        else
                        {
                            equalCRC = true;
                        }
                        dataPos = dataPos + 2;                       
                        short tableNameSize = BitConverter.ToInt16(unChecksummizedChunk, dataPos);
                        // A zero or negative name length counts as 8 bytes.
                        if (tableNameSize <= 0)
                            tableNameSize = 8;
                        dataPos = dataPos + 2 + tableNameSize;
                        string checksumOnTableName = String.Empty;
                        if (version >= 103)
                        {
                            dataPos += 8; // Unknown 
                            // From version 103 the key is the last 16 bytes of the payload,
                            // offsets 492-507. Both renderings drop trailing zero bytes.
                            Array.Copy(unChecksummizedChunk, 508 - unCheckssummizedArray.Length, unCheckssummizedArray, 0, unCheckssummizedArray.Length);
                            if (equalCRC)
                            {
                                checksumOnTableName = byteArrayToHexString(unCheckssummizedArray, 0, unCheckssummizedArray.Length, true);
                            }
                            else
                            {
                                checksumOnTableName = byteArrToString(unCheckssummizedArray, 0, unCheckssummizedArray.Length, true);
                            }
                            keyStr = checksumOnTableName;
                        }
                        // When there is room, before payload offset 482, a second length-prefixed
                        // name is skipped.
                        if (dataPos < (512 - 30))
                        {                           
                            tableNameSize = BitConverter.ToInt16(unChecksummizedChunk, dataPos);                           
                            dataPos = dataPos + 2 + tableNameSize;                           
                            if (version >= 101)
                            {
                                if (dataPos + 21 < (502 - 20))
                                {
                                    char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
                                    System.Collections.Generic.List<char> fileNameCharsList = new System.Collections.Generic.List<char>(invalidFileNameChars);
                                    // Bytes that are not allowed in file names are skipped before
                                    // the 21-byte unique string is read. If there is not enough
                                    // room left, the unique number is used in decimal instead.
                                    while (fileNameCharsList.Contains((char)unChecksummizedChunk[dataPos]))
                                        dataPos++;
                                    uniqueNumStr = byteArrToString(unChecksummizedChunk, dataPos, 21, true);
                                    dataPos = dataPos + 21;
                                }
                                else
                                    uniqueNumStr = uniqueNum.ToString();
                            }

                        }
                        byte[] compressedDesignBlock = new byte[designSize];
                        Array.Copy(unChecksummizedChunk, designBlockStart, compressedDesignBlock, 0, designSize);
                        udtDesignBlock = UnCompressDataSafe(compressedDesignBlock);

                        // Create new table or add data to a previous one with same design
                        Table tbl = restoreTableFromUdtDesignBlock(udtDesignBlock, numOfRows);
                        // restoreTableFromUdtDesignBlock may replace the design's row count with
                        // the header's, so the count actually used is read back from the table.
                        numOfRows = tbl.RowsCount;
                        // Calculate all identifiers of the name
                        tableName = "";
                        // The name is built as unique string, table name and key. Example: unique
                        // string "12345", table "Recipes" and key "0A1B" give "12345 - Recipes
                        // [0A1B ]". The key is added only when something comes before it.
                        if (!string.IsNullOrEmpty(uniqueNumStr))
                        {
                            tableName += uniqueNumStr;
                        }

                        if (!string.IsNullOrEmpty(tbl.Name))
                        {
                            if (!string.IsNullOrEmpty(tableName))
                            {
                                tableName += " - ";

                            }

                            tableName += tbl.Name;
                        }
                        if (!string.IsNullOrEmpty(keyStr) && !string.IsNullOrEmpty(tableName))
                        {
                            tableName += " [";
                            tableName += keyStr;
                            tableName += " ]";
                        }
                        // Identity of this header. A later header with the same composite name
                        // counts as a continuation only if all three values match.
                        UdtTableInformation udtTableInformation = new UdtTableInformation() { DesignCrc = designCrc, KeyString = keyStr, UniqueNumber = uniqueNum };

                        // New name: the restored table is registered, and its header and identity
                        // are kept under that name.
                        if (!Tables.ContainsKey(tableName))
                        {
                            tbl.Name = tableName;
                            this.Tables.Add(tableName, tbl);
                            m_udtHeaders.Add(tbl, udtHeader);
                            udtTablesInfo.Add(tableName, udtTableInformation);
                        }
                        else if (udtTablesInfo[tableName] == udtTableInformation)
                        {
                            // Same name and same CRC, key and unique number: this header continues
                            // an earlier table. Empty rows for numOfRows more rows are appended,
                            // the newly restored table is dropped, and since tableName is
                            // unchanged the data chunks that follow extend the same buffer.
                            tbl = Tables[tableName];
                            int tableOldRowsCount = tbl.Rows.Count();

                            for (int rowIndex = tableOldRowsCount; rowIndex < tableOldRowsCount + numOfRows; rowIndex++)
                            {
                                for (int colIndex = 0; colIndex < tbl.Columns.Count(); colIndex++)
                                {
                                    Cell tableCell = new Cell(tbl.Columns[colIndex]);
                                    tbl.Cells.Add(tableCell);
                                    for (int fldIndex = 0; fldIndex < tbl.Columns[colIndex].FieldsCount; fldIndex++)
                                    {
                                        Field fld = new Field(tableCell, fldIndex);
                                        tableCell.Fields.Add(fld);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Same name but a different identity: the first free suffix is used.
                            // Example: with "A" and "A-0" already taken, the table becomes "A-1".
                            for (int i = 0; i < Int32.MaxValue; i++)
                            {
                                if (!Tables.ContainsKey(tableName + "-" + i.ToString()))
                                {
                                    tableName = tableName + "-" + i.ToString();
                                    tbl.Name = tableName;
                                    Tables.Add(tableName, tbl);
                                    m_udtHeaders.Add(tbl, udtHeader);
                                    udtTablesInfo.Add(tableName, udtTableInformation);
                                    break;
                                }
                            }
                        }
                    }
                }
                else if(Tables.ContainsKey(tableName))
                {                   
                    // Data chunk: its bytes go to the buffer of the table named by the latest
                    // header. Chunks that come before any header, or after a header that produced
                    // no table, are dropped.
                    Table currentTable = Tables[tableName];
                    // Total byte size of the table's cells over both column groups at the current
                    // row count. The buffer is capped there, so padding in the last chunk is not
                    // taken. Example: a 1200-byte table takes 508, 508 and then 184 bytes from
                    // three chunks.
                    int oldTableSize = currentTable.Size(false) + currentTable.Size(true);
                    // Need to copy table size * chunk number to a buffer temp
                    if (tablesBuffers.ContainsKey(tableName))
                    {
                        int sizeToCopyOfChunk = oldTableSize - tablesBuffers[tableName].Count();
                        tablesBuffers[tableName].AddRange(unChecksummizedChunk.Take(Math.Min(sizeToCopyOfChunk,unChecksummizedChunk.Length)));
                    }
                    else
                        tablesBuffers.Add(tableName, unChecksummizedChunk.Take(Math.Min(oldTableSize, unChecksummizedChunk.Length)).ToList());
                }               
                currentIndex += sizeToCopy;              
            }
            try
            {
                
                Dictionary<string,List<byte>>.KeyCollection keyColl = tablesBuffers.Keys;
                
                // Buffers are decoded only after every chunk is read, because continuation headers
                // add rows and enlarge each table's expected size while reading goes on.
                foreach(string keyValue in keyColl)
                {
                    List<byte> buffWValues = tablesBuffers[keyValue];
                    Table DbAsTable = Tables[keyValue];
                    // Flags false and true fill the whole grid from the buffer, the same pair
                    // getTableDataForUdt uses to write it. Any failure here is reported as
                    // CorruptedFile.
                    DbAsTable.FillCellsFromBinaryData(buffWValues.ToArray(), 0, 0, DbAsTable.Rows.Count() - 1, DbAsTable.Columns.Count() - 1, false, true);
                }                 
            }
            catch
            {
                throw new DataTablesExceptions("File could not be opened, it might be corrupted", DataTablesExceptions.DataTablesException.CorruptedFile);       
            }
        }

        /// <summary>
        /// Decides whether a payload piece is a header by parsing it as one. The design size must
        /// be positive and fit inside the piece, the length fields must stay in range, and the
        /// design must decompress to a non-empty array. Any exception, from an out-of-range read or
        /// from decompression, means the piece is treated as data.
        /// </summary>
        private bool prvIsHeaderChunk(byte[] pChunk)
        {
            int scanPos = 4;
            bool isHeaderChunk = false;
            try
            {
                BitConverter.ToUInt32(pChunk, scanPos);      // tableID
                scanPos = scanPos + 4;
                BitConverter.ToUInt32(pChunk, scanPos);    //timestamp
                scanPos = scanPos + 4;
                short designSize = BitConverter.ToInt16(pChunk, scanPos);
                scanPos = scanPos + 2;
                // Example: a design size of 600 in a 508-byte piece returns false before anything
                // is copied.
                if ((designSize <= 0) || ((scanPos + designSize) >= pChunk.Length))
                {
                    return false;
                }
                byte[] clearDesignBlock = null;
                byte[] compressedDesignBlock = new byte[designSize];
                Array.Copy(pChunk, scanPos, compressedDesignBlock, 0, designSize);
                scanPos = scanPos + designSize;
                if (scanPos > pChunk.Length)
                {
                    return false;
                }
                BitConverter.ToInt32(pChunk, scanPos);   // designCrc
                scanPos = scanPos + 4;
                scanPos = scanPos + 4; //Unk 
                int numOfRows = BitConverter.ToInt32(pChunk, scanPos);
                scanPos = scanPos + 16; //Unk 
                scanPos = scanPos + 2; //unk
                short tableNameSize = BitConverter.ToInt16(pChunk, scanPos);
                if (tableNameSize < 0)
                    tableNameSize = 8;
                scanPos = scanPos + 2 + tableNameSize;
                if (scanPos > pChunk.Length)
                {
                    return false;
                }
                tableNameSize = BitConverter.ToInt16(pChunk, scanPos);
                scanPos = scanPos + 2 + tableNameSize;

                try
                {
                    clearDesignBlock = UnCompressDataSafe(compressedDesignBlock);
                    if (clearDesignBlock.Length > 0)
                        isHeaderChunk = true;
                }
                catch
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return isHeaderChunk;
        }

        /// <summary>
        /// Skips trailing zero bytes, then scans the rest backwards and returns true at the first
        /// byte whose char value is in Path.GetInvalidFileNameChars. Each byte is cast straight to
        /// char, so only values 0-255 are compared.
        /// </summary>
        private bool isByteArrayContainFileNameChars(byte[] pByteArray)
        {
            bool retVal = false;
            char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
            System.Collections.Generic.List<char> fileNameCharsList = new System.Collections.Generic.List<char>(invalidFileNameChars);

            int actualLen = pByteArray.Length - 1;
            // Example: for {0x41, 0x00, 0x00} the index steps 2, 1, 0; the post-decrement leaves
            // it at -1, and the increment below returns it to 0, the last non-zero byte.
            while (actualLen > -1 && pByteArray[actualLen--] == 0)
                ;
            actualLen++;
            while (actualLen > -1)
            {
                if (fileNameCharsList.Contains((char)pByteArray[actualLen--]))
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Turns a range of bytes into uppercase hex, two digits per byte. With pStopAtNull,
        /// trailing zero bytes at the end of the whole array are removed first and the range is cut
        /// to fit. Example: {0x0A, 0xFF, 0x00} from 0 with length 3 gives "0AFF".
        /// </summary>
        private string byteArrayToHexString(byte[] pByteArr, int pStart, int pLength, bool pStopAtNull)
        {
            int stopIndex = pByteArr.Length - 1;
            if (pStopAtNull)
            {
                // Post-decrement leaves stopIndex one below the last non-zero byte, and the
                // increment after the loop moves it back onto that byte.
                while (stopIndex > -1 && pByteArr[stopIndex--] == 0)
                    ;
                stopIndex++;
            }

            if (pStart > stopIndex)
                return String.Empty;
            if (pStart + pLength > stopIndex)
                pLength = stopIndex - pStart + 1;
            StringBuilder hex = new StringBuilder(pLength);
            for (int i = pStart; i < pLength + pStart; i++)
                hex.Append(String.Format(pByteArr[i] > 15 ? "{0:X}" : "0{0:X}", pByteArr[i]));
            return hex.ToString();
        }

        /// <summary>
        /// Decodes a byte range as text. With pStopAtNull it stops at the first zero byte inside
        /// the range. The bytes are converted from Encoding.Default to UTF-16 and then passed
        /// through Bidi.RearrangeHebrewInString. Arguments outside the array, or a zero length,
        /// return an empty string.
        /// </summary>
        private string byteArrToString(byte[] pByteArr, int pStart, int pLength, bool pStopAtNull)
        {
            string retStr = "";

            if ((pStart + pLength <= pByteArr.Length) && pLength > 0 && pStart >= 0)
            {
                if (pStopAtNull)
                {
                    int i;
                    for (i = pStart; (i < pStart + pLength) && pByteArr[i] != 0x00; i++) ;
                    pLength = i - pStart;
                }
                byte[] hebString = new byte[pLength];
                Array.Copy(pByteArr, pStart, hebString, 0, pLength);
                byte[] uniString = Encoding.Convert(Encoding.Default, Encoding.Unicode, hebString);
                char[] chars = new char[Encoding.Unicode.GetCharCount(uniString, 0, uniString.Length)];
                Encoding.Unicode.GetChars(uniString, 0, uniString.Length, chars, 0);
                retStr = new string(chars);
                retStr = Bidi.RearrangeHebrewInString(retStr);
            }
            return retStr;
        }

        /// <summary>
        /// Writes each table as a chunk group: one 512-byte header chunk followed by as many
        /// 512-byte data chunks as its cell data needs. Each chunk starts with its own 4-byte
        /// checksum. Only tables loaded from a UDT file can be saved this way, and tables with
        /// part-of-project columns are rejected.
        /// </summary>
        private void saveTablesIntoUdtFile(string filepath)
        {
            if (m_udtHeaders.Count == 0)
                throw new DataTablesExceptions("Cannot save into UDT file format from XML or FDT file formats, or from Data Tables Structure that was read from PLC.", DataTablesExceptions.DataTablesException.OperantionNotValid);
                
            List<byte> retByteArray = new List<byte>();

            for (int i = 0; i < Tables.Count(); i++)
            {
                Table tbl;

                byte[] tableBinData;
                byte[] tableChunk;
                byte[] headerBinData;

                // One 508-byte payload buffer, checksummed and copied into each data chunk in
                // turn.
                byte[] innerBuffer = new byte[512 - 4];
                
                byte[] crcArr;
                int innerBufferSize=508;
                int crc;
                int offset = 34;
                int bytesToSkip = 0;

                try
                {
                    tbl = Tables[i];
                }
                catch
                {
                    throw new DataTablesExceptions("Table index must be non-negative and less than the number of tables.", DataTablesExceptions.DataTablesException.UnexpectedError);   
                }

                int retainSize = tbl.Size(true);
                if (retainSize > 0)
                {
                    throw new DataTablesExceptions("Saving table to UDT with part of project columns is not allowed", DataTablesExceptions.DataTablesException.UnexpectedError);   
                }

                tableBinData = getTableDataForUdt(tbl);
                // Example: 1000 data bytes give 1 + 1 = 2 and, since 1000 % 508 = 492, one more,
                // so 3 chunks: the header plus data chunks of 508 and 492 bytes. 1016 bytes also
                // give 3; 0 bytes give only the header chunk.
                int chunkGroups = 1 + tableBinData.Length / innerBufferSize;
                if (tableBinData.Length % innerBufferSize != 0)
                    chunkGroups++;

                tableChunk = new byte[512 * chunkGroups];
                headerBinData = getUdtHeader(tbl);

                // The header chunk's checksum covers the header bytes exactly as they are copied
                // in behind it.
                byte[] crcInHeader = (BitConverter.GetBytes(calcChecksum(headerBinData)));
                Array.Copy(crcInHeader, 0, tableChunk, 0, 4);

                Array.Copy(headerBinData, 0, tableChunk, 4, headerBinData.Length);
                for (int chunkIdx = 1; chunkIdx < chunkGroups; chunkIdx++)
                {
                    // Data chunk k starts at 512·k and carries data bytes from 508·(k-1).
                    offset = chunkIdx * 512;
                    bytesToSkip = (chunkIdx-1)*innerBufferSize;

                    int innerCopySize = innerBufferSize;
                    if (innerCopySize > tableBinData.Length - bytesToSkip)
                        innerCopySize = tableBinData.Length - bytesToSkip;
                    Array.Copy(tableBinData, bytesToSkip, innerBuffer, 0, innerCopySize);
                    crc = calcChecksum(innerBuffer);
                    crcArr = BitConverter.GetBytes(crc);
                    Array.Copy(crcArr, 0, tableChunk, offset, 4);
                    offset = offset + 4;
                    Array.Copy(innerBuffer, 0, tableChunk, offset, innerBufferSize);
                }
                retByteArray.AddRange(tableChunk);
            }
            try
            {
                File.WriteAllBytes(filepath, retByteArray.ToArray());
            }
            catch (Exception ex)
            {
                throw new DataTablesExceptions("Could not save tables into file '" + filepath + "'. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.FileIOException);   
            }
        }
      
        /// <summary>
        /// Takes the compressed design out of a UDT header: a 2-byte size at offset 12 and the
        /// bytes from offset 14, the positions loadTablesFromUdtFile also reads.
        /// </summary>
        private void splitBlocksFromUdtFile(byte[] topicBlock, out byte[] designBlock)
        {
            int dbSize;    //Design Block size

            dbSize = BitConverter.ToInt16(topicBlock, 12);
            designBlock = new byte[dbSize];
            Array.Copy(topicBlock, 14, designBlock, 0, dbSize);
        }

        /// <summary>
        /// Parses one uncompressed per-table design. Bytes 0-1 give the length of the table info at
        /// offset 2, and names follow it. The info uses the same column count, key, row count and
        /// 26-byte records as the full design. Unlike createTablesColFromDesignBlock,
        /// part-of-project columns are parsed but left out of the table, and the table is returned,
        /// not added.
        /// </summary>
        private Table restoreTableFromUdtDesignBlock (byte[] designBlock, int numOfRows)
        {
            // Here tablesCount is the offset where names begin, not a count. Example: a stored
            // length of 58 (6 info bytes plus two 26-byte records) puts names at 60.
            int tablesCount = BitConverter.ToUInt16(designBlock, 0) + 2;
            int tableInfoSize = designBlock.Length - tablesCount;
            byte[] namesByteArray = new byte[tableInfoSize];
            Array.Copy(designBlock, tablesCount, namesByteArray, 0, tableInfoSize);

            //Copy names array   
            string[] words;           
            string txt = Encoding.Default.GetString(namesByteArray);
            words = txt.Split('\0');            

            int currWordIdx = 0;
            int currentOffset = 2;
            byte[] tableByteArray = new byte[tablesCount - 2];          
            Array.Copy(designBlock, currentOffset, tableByteArray, 0, tableByteArray.Length);
            
                Table currentTable = new Table(this);
                int columnsCount = BitConverter.ToUInt16(tableByteArray, 0);
                int tableKey = BitConverter.ToUInt16(tableByteArray, 2);
                int rowsCount = BitConverter.ToUInt16(tableByteArray, 4);
                
                currentTable.Key = tableKey;
                currentTable.Name = words[currWordIdx];
                currWordIdx++;
                // Iterate columns
                int colInfoOffset = 6;
                for (int j = 1; j <= columnsCount; j++)
                {
                    byte[] columnByteArray = new byte[26];
                    Array.Copy(tableByteArray, colInfoOffset, columnByteArray, 0, columnByteArray.Length);
                    colInfoOffset += 26;
                    FieldType colFieldType = (FieldType)BitConverter.ToUInt16(columnByteArray, 2);
                    Evteria.DataTables.Columns.Column column;
                    switch (colFieldType)
                    {
                        case (FieldType.Boolean):
                            column = new Evteria.DataTables.Columns.ColumnBoolean(currentTable, (j - 1));
                            break;
                        case (FieldType.Int16):
                        case (FieldType.Int32):
                        case (FieldType.UInt32):
                        case (FieldType.Byte):
                        case (FieldType.UInt16):
                            column = new Evteria.DataTables.Columns.ColumnNumeric(currentTable, (j - 1));
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).FormatView = (FormatView)columnByteArray[14];
                            if (colFieldType != FieldType.UInt32)
                            {
                                int colMinValue = BitConverter.ToInt32(columnByteArray, 18);
                                int colMaxValue = BitConverter.ToInt32(columnByteArray, 22);
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Min = colMinValue;
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Max = colMaxValue;
                            }
                            else
                            {
                                uint colMinValue = BitConverter.ToUInt32(columnByteArray, 18);
                                uint colMaxValue = BitConverter.ToUInt32(columnByteArray, 22);
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Min = colMinValue;
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Max = colMaxValue;
                            }
                            break;
                        case (FieldType.Float):
                            column = new Evteria.DataTables.Columns.ColumnFloat(currentTable, (j - 1));
                            break;
                        case (FieldType.String):
                            column = new Evteria.DataTables.Columns.ColumnString(currentTable, (j - 1));
                            int maxLength = BitConverter.ToUInt16(columnByteArray, 10);
                            ((Evteria.DataTables.Columns.ColumnString)column).MaxLength = maxLength;
                            break;
                        case (FieldType.Timer):
                            column = new Evteria.DataTables.Columns.ColumnTimer(currentTable, (j - 1));
                            break;
                        case (FieldType.AddressOfMI):
                        case (FieldType.AddressOfML):
                        case (FieldType.AddressOfSI):
                        case (FieldType.AddressOfSL):
                        case (FieldType.AddressOfMB):
                        case (FieldType.AddressOfInput):
                        case (FieldType.AddressOfOutput):
                        case (FieldType.AddressOfDW):
                        case (FieldType.AddressOfSDW):
                        case (FieldType.AddressOfTimer):
                        case (FieldType.AddressOfXB):
                        case (FieldType.AddressOfXI):
                        case (FieldType.AddressOfXL):
                        case (FieldType.AddressOfXDW):
                            column = new Evteria.DataTables.Columns.ColumnNumeric(currentTable, (j - 1));
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).FormatView = FormatView.Decimal;
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).Min = 0;
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).Max = 0;
                            break;
                        default:
                            column = null;
                            break;
                    }
                    if (column != null)
                    {
                        int fieldsCount = BitConverter.ToUInt16(columnByteArray, 6);
                        int colKey = BitConverter.ToUInt16(columnByteArray, 8);
                        column.Key = colKey;
                        column.ReadOnly = Convert.ToBoolean(columnByteArray[12]);
                        column.PartOfProject = Convert.ToBoolean(columnByteArray[13]);
                        column.Name = words[currWordIdx];
                        column.Type = colFieldType;
                        currWordIdx++;
                        if (colFieldType == FieldType.String)
                        {
                            column.InitFieldsDescriptionsArray(1);
                            column.SetFieldDescription(0, words[currWordIdx]);
                            currWordIdx += fieldsCount;
                        }
                        else if (fieldsCount > 0)
                        {
                            column.InitFieldsDescriptionsArray(fieldsCount);
                            for (int fieldIndex = 0; fieldIndex < fieldsCount; fieldIndex++)
                            {
                                column.SetFieldDescription(fieldIndex, words[currWordIdx]);
                                currWordIdx++;
                            }
                        }
                        if (!column.PartOfProject)
                        {
                            currentTable.Columns.Add(column.Name, column);
                        }
                    }
                    else // Bypass unsupported types
                    {
                        currWordIdx++;
                        int fieldsCount = BitConverter.ToUInt16(columnByteArray, 6);
                        currWordIdx += fieldsCount;
                    }
                }
                // Fix rows number for UDT
                if (rowsCount != numOfRows && numOfRows != 0)
                {
                    // A non-zero header row count that differs from the design wins and marks the
                    // set read-only; 0 keeps the design's count.
                    readOnly = true;
                    rowsCount = numOfRows;
                }
                //Set Rows
                for (int rowIndex = 0; rowIndex < rowsCount; rowIndex++)
                {
                    for (int colIndex = 0; colIndex < currentTable.Columns.Count(); colIndex++)
                    {
                        Cell tableCell = new Cell(currentTable.Columns[colIndex]);
                        currentTable.Cells.Add(tableCell);
                        for (int fieldIdx = 0; fieldIdx < currentTable.Columns[colIndex].FieldsCount; fieldIdx++)
                        {
                            Field fld = new Field(tableCell, fieldIdx);
                            tableCell.Fields.Add(fld);
                        }
                    }
                }
                return currentTable;          
        }

        /// <summary>
        /// Same parse as restoreTableFromUdtDesignBlock, but it takes a compressed design and
        /// decompresses it first. The table is added to Tables under its design name when it has at
        /// least one column, and the design's row count is used as stored.
        /// </summary>
        private void createTablesFromUdtDesignBlock(byte[] designBlock)
        {
            designBlock = UnCompressDataSafe(designBlock);
            int tablesCount = BitConverter.ToUInt16(designBlock, 0) + 2;
            int tableInfoSize = designBlock.Length - tablesCount;
            byte[] namesByteArray = new byte[tableInfoSize];
            Array.Copy(designBlock, tablesCount, namesByteArray, 0, tableInfoSize);
            
            //Copy names array   
            string[] words;           
            string txt = Encoding.Default.GetString(namesByteArray);
            words = txt.Split('\0');            

            int currWordIdx = 0;
            int currentOffset = 2;
            byte[] tableByteArray = new byte[tablesCount - 2];          
            Array.Copy(designBlock, currentOffset, tableByteArray, 0, tableByteArray.Length);
            
                Table currentTable = new Table(this);
                int columnsCount = BitConverter.ToUInt16(tableByteArray, 0);
                int tableKey = BitConverter.ToUInt16(tableByteArray, 2);
                int rowsCount = BitConverter.ToUInt16(tableByteArray, 4);
                
                currentTable.Key = tableKey;
                currentTable.Name = words[currWordIdx];
                currWordIdx++;
                // Iterate columns
                int colInfoOffset = 6;
                for (int j = 1; j <= columnsCount; j++)
                {
                    byte[] columnByteArray = new byte[26];
                    Array.Copy(tableByteArray, colInfoOffset, columnByteArray, 0, columnByteArray.Length);
                    colInfoOffset += 26;
                    FieldType colFieldType = (FieldType)BitConverter.ToUInt16(columnByteArray, 2);
                    Evteria.DataTables.Columns.Column column;
                    switch (colFieldType)
                    {
                        case (FieldType.Boolean):
                            column = new Evteria.DataTables.Columns.ColumnBoolean(currentTable, (j - 1));
                            break;
                        case (FieldType.Int16):
                        case (FieldType.Int32):
                        case (FieldType.UInt32):
                        case (FieldType.Byte):
                        case (FieldType.UInt16):
                            column = new Evteria.DataTables.Columns.ColumnNumeric(currentTable, (j - 1));
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).FormatView = (FormatView)columnByteArray[14];
                            if (colFieldType != FieldType.UInt32)
                            {
                                int colMinValue = BitConverter.ToInt32(columnByteArray, 18);
                                int colMaxValue = BitConverter.ToInt32(columnByteArray, 22);
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Min = colMinValue;
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Max = colMaxValue;
                            }
                            else
                            {
                                uint colMinValue = BitConverter.ToUInt32(columnByteArray, 18);
                                uint colMaxValue = BitConverter.ToUInt32(columnByteArray, 22);
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Min = colMinValue;
                                ((Evteria.DataTables.Columns.ColumnNumeric)column).Max = colMaxValue;
                            }
                            break;
                        case (FieldType.Float):
                            column = new Evteria.DataTables.Columns.ColumnFloat(currentTable, (j - 1));
                            break;
                        case (FieldType.String):
                            column = new Evteria.DataTables.Columns.ColumnString(currentTable, (j - 1));
                            int maxLength = BitConverter.ToUInt16(columnByteArray, 10);
                            ((Evteria.DataTables.Columns.ColumnString)column).MaxLength = maxLength;
                            break;
                        case (FieldType.Timer):
                            column = new Evteria.DataTables.Columns.ColumnTimer(currentTable, (j - 1));
                            break;
                        case (FieldType.AddressOfMI):
                        case (FieldType.AddressOfML):
                        case (FieldType.AddressOfSI):
                        case (FieldType.AddressOfSL):
                        case (FieldType.AddressOfMB):
                        case (FieldType.AddressOfInput):
                        case (FieldType.AddressOfOutput):
                        case (FieldType.AddressOfDW):
                        case (FieldType.AddressOfSDW):
                        case (FieldType.AddressOfTimer):
                        case (FieldType.AddressOfXB):
                        case (FieldType.AddressOfXI):
                        case (FieldType.AddressOfXL):
                        case (FieldType.AddressOfXDW):
                            column = new Evteria.DataTables.Columns.ColumnNumeric(currentTable, (j - 1));
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).FormatView = FormatView.Decimal;
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).Min = 0;
                            ((Evteria.DataTables.Columns.ColumnNumeric)column).Max = 0;
                            break;
                        default:
                            column = null;
                            break;
                    }
                    if (column != null)
                    {
                        int fieldsCount = BitConverter.ToUInt16(columnByteArray, 6);
                        int colKey = BitConverter.ToUInt16(columnByteArray, 8);
                        column.Key = colKey;
                        column.ReadOnly = Convert.ToBoolean(columnByteArray[12]);
                        column.PartOfProject = Convert.ToBoolean(columnByteArray[13]);
                        column.Name = words[currWordIdx];
                        column.Type = colFieldType;
                        currWordIdx++;
                        if (colFieldType == FieldType.String)
                        {
                            column.InitFieldsDescriptionsArray(1);
                            column.SetFieldDescription(0, words[currWordIdx]);
                            currWordIdx += fieldsCount;
                        }
                        else if (fieldsCount > 0)
                        {
                            column.InitFieldsDescriptionsArray(fieldsCount);
                            for (int fieldIndex = 0; fieldIndex < fieldsCount; fieldIndex++)
                            {
                                column.SetFieldDescription(fieldIndex, words[currWordIdx]);
                                currWordIdx++;
                            }
                        }
                        if (!column.PartOfProject)
                        {
                            currentTable.Columns.Add(column.Name, column);
                        }
                    }
                    else // Bypass unsupported types
                    {
                        currWordIdx++;
                        int fieldsCount = BitConverter.ToUInt16(columnByteArray, 6);
                        currWordIdx += fieldsCount;
                    }
                }
                //Add Table to collection
                if (currentTable.Columns.Count() > 0)
                    Tables.Add(currentTable.Name, currentTable);
                //Set Rows
                for (int rowIndex = 0; rowIndex < rowsCount; rowIndex++)
                {
                    for (int colIndex = 0; colIndex < currentTable.Columns.Count(); colIndex++)
                    {
                        Cell tableCell = new Cell(currentTable.Columns[colIndex]);
                        currentTable.Cells.Add(tableCell);
                        for (int fieldIdx = 0; fieldIdx < currentTable.Columns[colIndex].FieldsCount; fieldIdx++)
                        {
                            Field fld = new Field(tableCell, fieldIdx);
                            tableCell.Fields.Add(fld);
                        }
                    }
                }
            
        }
    
        /// <summary>
        /// Gives the 512-byte UDT header for a table. A header kept from a UDT load is returned
        /// unchanged. Otherwise one is built. Offsets in this array: 4 holds 101, 6 holds 1, 8-15
        /// are 0xFF, 16-17 the even-rounded design size, then the compressed design, its CRC-32,
        /// row counts, the exact byte size, the name length and name, and a fixed trailing text.
        /// Bytes 0-3 get the checksum last.
        /// </summary>
        private byte[] getUdtHeader(Table table)
        {
            if (m_udtHeaders.ContainsKey(table))
                return m_udtHeaders[table];
            byte[] headerByteArray = new byte[512];
            int currentIndex = 4;
            int designCrc=0;
            int crc = 0;
            byte[] tempByteArray;
            byte[] clearTableDesignBin;
            short compressedTableDesign = 0;

            // 4-5 8-13 Version & unique number
            headerByteArray[currentIndex] = 101;
            currentIndex = currentIndex + 2;
            headerByteArray[currentIndex] = 1;
            currentIndex = currentIndex + 2;
            // Bytes 8-15 are all set to 0xFF by these two loops.
            for (; currentIndex < 12; currentIndex++)
            {
                headerByteArray[currentIndex] = 0xFF;
            }
            for (; currentIndex < 16; currentIndex++)
            {
                headerByteArray[currentIndex] = 0xFF;
            }
            // Design Block
            
          // create table design block
          try
          {
            // With a stored design block, the table's records and names are copied from it,
            // keeping its key and original column records; otherwise they are rebuilt from the
            // table objects.
            if (m_DesignBlock.Length > 0) clearTableDesignBin = this.getTableDesignBinDataUsingDesignBlock(table, m_DesignBlock);
            else clearTableDesignBin= this.getTableDesignBinData(table);            
          }
          catch (Exception ex)
          {
            throw new DataTablesExceptions("Could not reconstruct byte array from table design. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.UnexpectedError);
          }
    
          // compress table design block
          try
          {
            tempByteArray = CompressData(clearTableDesignBin);
          }
          catch (Exception ex)
          {
            throw new DataTablesExceptions("Could not compress table design byte array. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.UnexpectedError);
          }
            compressedTableDesign = (short)tempByteArray.Length;
            // Keeps room for the fixed fields after the design plus the name. Example: at index
            // 16, a 300-byte design and a 10-character name need 16 + 300 + 50 + 10 = 376 bytes,
            // within 512.
            if (currentIndex + compressedTableDesign + 50 + table.Name.Length > 512)
            {
                throw new DataTablesExceptions("Table design is too big. Reduce table row size and try again", DataTablesExceptions.DataTablesException.UnexpectedError);   
            }
            // The size is stored rounded up to even, and the write position moves by the rounded
            // amount, so a 301-byte design takes 302 bytes ending in a zero pad byte.
            Array.Copy(BitConverter.GetBytes((short)((compressedTableDesign & 1) == 1 ? compressedTableDesign + 1 : compressedTableDesign)), 0, headerByteArray, currentIndex, 2);
            currentIndex += 2;

            if (compressedTableDesign > 0)
            {
                Array.Copy(tempByteArray, 0, headerByteArray, currentIndex, tempByteArray.Length);
                currentIndex = currentIndex + ((compressedTableDesign & 1) == 1 ? compressedTableDesign + 1 : compressedTableDesign);
            }

            // Calculate designCRC
            try
            {
              // CRC-32 of the compressed design only, without the pad byte.
              crc = CalcCrc(tempByteArray);
            }
            catch (Exception ex)
            {
              throw new DataTablesExceptions("Crc could not be calculated on table design. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.UnexpectedError);
            }
            Array.Copy(BitConverter.GetBytes(crc), 0, headerByteArray, currentIndex, 4);
            // Four CRC bytes plus two left zero.
            currentIndex = currentIndex + 6;

            // The row count is written twice, ten bytes apart, with the bytes between left zero.
            Array.Copy(BitConverter.GetBytes((short)table.RowsCount), 0, headerByteArray, currentIndex, 2);
            currentIndex += 10; // Bypass unknown fields
            Array.Copy(BitConverter.GetBytes((short)table.RowsCount), 0, headerByteArray, currentIndex, 2);
            currentIndex = currentIndex + 2;

            // Byte size of the full row data over both column groups, stored in two bytes.
            int exactByteSize = table.SizeOfCols(0, table.Columns.Count() - 1, false) + table.SizeOfCols(0, table.Columns.Count() - 1, true);
            Array.Copy(BitConverter.GetBytes((short)exactByteSize), 0, headerByteArray, currentIndex, 2);
            currentIndex = currentIndex + 2;

            currentIndex += 16; // Bypass unknown fields . Maybe 4 bytes of size + 12 checksum
           
            Array.Copy(BitConverter.GetBytes((short)table.Name.Length), 0, headerByteArray, currentIndex, 2);
            currentIndex = currentIndex + 2;
            tempByteArray = Encoding.Default.GetBytes(table.Name);
            Array.Copy(tempByteArray, 0, headerByteArray, currentIndex, tempByteArray.Length);
            currentIndex = currentIndex + tempByteArray.Length;
            tempByteArray = Encoding.Default.GetBytes("Created_by_SD_Tools");
            Array.Copy(tempByteArray, 0, headerByteArray, currentIndex, tempByteArray.Length);

            // The checksum is taken while bytes 0-3 are still zero, so it equals the 24-bit sum
            // over bytes 4-511 alone.
            int headerCrc = calcChecksum(headerByteArray);
            Array.Copy(BitConverter.GetBytes(headerCrc), 0, headerByteArray, 0, 4);
            return headerByteArray;
        }

        /// <summary>
        /// Serialises every cell with the flags false and true, the pair loadTablesFromUdtFile uses
        /// to read them back.
        /// </summary>
        private byte[] getTableDataForUdt(Table table)
        {
            return table.GetBinaryDataFromCells(0, 0, table.RowsCount-1, table.Columns.Count()-1, false, true);
        }
        
        /// <summary>
        /// Reads an FDT file. After the checksums are removed, payload bytes 4-7 give the size of a
        /// data section at byte 16, which holds the design CRC, the part-of-project block and the
        /// compressed design. After that section, padded to a 508 boundary, come each table's
        /// non-part-of-project values in table order. Part-of-project values come from the
        /// part-of-project block, also in table order.
        /// </summary>
        private void loadTablesFromFdtFile(string filepath)
        {
            byte[] fdtBinData;
            int designCrc;
            try
            {
                fdtBinData = File.ReadAllBytes(filepath);
            }
            catch (Exception ex)
            {
                throw new DataTablesExceptions("Could not open file: '" + filepath + "' Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.FileIOException);
            }
            if ((fdtBinData == null)
                || (fdtBinData.Length < 512)
                || (fdtBinData.Length % 512 != 0))
            {
                throw new DataTablesExceptions("Invalid or corrupted FDT File", DataTablesExceptions.DataTablesException.CorruptedFile);
            }

            List<byte> unchecksummedListByte = new List<byte>();
            try
            {
                unchecksummedListByte.AddRange(stripChecksumsFromSdFileBinaryData(fdtBinData));
            }
            catch
            {
                throw new DataTablesExceptions("Invalid or corrupted FDT File", DataTablesExceptions.DataTablesException.CorruptedFile);
            }

            byte[] unchecksummedArrayByte = unchecksummedListByte.ToArray();

            byte[] compressedDesignBlock;
            byte[] partOfProjectBlock;
            byte[] dataBlock;
            // The data size must fit in what follows byte 16; a negative or too large value is
            // CorruptedFile.
            int dataSize = BitConverter.ToInt32(unchecksummedArrayByte, 4);
            if (dataSize < 0 || dataSize > unchecksummedArrayByte.Length - 16)
            {
                throw new DataTablesExceptions("Invalid or corrupted FDT File", DataTablesExceptions.DataTablesException.CorruptedFile);
            }
            dataBlock = new byte[dataSize];
            Array.Copy(unchecksummedArrayByte, 16, dataBlock, 0, dataSize);
            
            try
            {
              splitBlocksFromDownloadTopic(dataBlock, out compressedDesignBlock, out partOfProjectBlock, out designCrc);
              m_DesignCrc = designCrc;
            }
            catch
            {
              throw new DataTablesExceptions("Failed reading DataTables structure from FDT File", DataTablesExceptions.DataTablesException.ReadTablesStructuresFailed);
            }

            try
            {
                createTablesColFromDesignBlock(compressedDesignBlock);
            }
            catch (Exception ex)
            {
                throw new DataTablesExceptions("Failed creating DataTables from design block. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.UnexpectedError);
            }

            try
            {
                int retainDataOffset = 0;
                // Example: a data size of 700 gives 716, and 716 % 508 = 208, so values start at
                // 716 + 300 = 1016.
                int bypassBytes = 16 + dataSize;
               
                // Align Start of Default Values to 512. Step toward FDT/UDT Uniformity
                if (bypassBytes % 508 != 0)
                {
                    bypassBytes += 508 - bypassBytes % 508;
                }
                for (int i = 0; i < Tables.Count(); i++)
                {
                    Table tbl = Tables[i];
                    // Size of the non-part-of-project columns; tables with none take no bytes from
                    // the value region.
                    int defualtTableSize = tbl.Size(false);
                    
                    if (defualtTableSize > 0)
                    {
                        byte[] defaultTableData = new byte[defualtTableSize];
                        Array.Copy(unchecksummedArrayByte, bypassBytes, defaultTableData, 0, defualtTableSize);
                        tbl.FillCellsFromBinaryData(defaultTableData, 0, 0,  
                                                                         (tbl.Rows.Count() - 1),
                                                                         (tbl.Columns.Count() - 1), false, false);
                        bypassBytes += defualtTableSize;
                    }

                    int tableRetainsSize = tbl.Size(true);

                    if (tableRetainsSize > 0)
                    {
                        byte[] retainData = new byte[tableRetainsSize];
                        Array.Copy(partOfProjectBlock, retainDataOffset, retainData, 0, tableRetainsSize);
                        tbl.FillCellsFromBinaryData(retainData, 0, 0,  
                                                                         (tbl.Rows.Count() - 1),
                                                                         (tbl.Columns.Count() - 1), true, false);
                        retainDataOffset += tableRetainsSize;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DataTablesExceptions("Failed loading DataTables values from file. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.UnexpectedError);
            }
            // Keeping the compressed design lets FDT and XML save reuse it with its CRC.
            m_DesignBlock = compressedDesignBlock;
        }

        /// <summary>
        /// Writes an FDT file, the layout loadTablesFromFdtFile reads. The payload is four fixed
        /// bytes, the data size and 0xFF filler up to byte 16, then the data section padded to 508
        /// bytes, then every table's non-part-of-project values padded to 120 × 1024 bytes and to
        /// 508. The payload is then cut into 508-byte pieces, each stored behind its checksum as a
        /// 512-byte chunk.
        /// </summary>
        private void saveTablesIntoFdtFile(string filepath)
        {
            if (m_udtHeaders.Count != 0)
                throw new DataTablesExceptions("FDT file cannot be created from a UDT file", DataTablesExceptions.DataTablesException.OperantionNotValid);
            
            List<byte> retByteArray = new List<byte>();
            retByteArray.Add(68);
            retByteArray.Add(66);
            retByteArray.Add(100);
            retByteArray.Add(255);
            byte[] tableByteArray;
            int designCrc;
            // A stored design block is written unchanged with its stored CRC; otherwise one is
            // built from the tables, along with its CRC.
            if (m_DesignBlock.Length > 0)
            {
                tableByteArray = m_DesignBlock;
                UnCompressDataSafe(tableByteArray);
                designCrc = m_DesignCrc;
            }
            else
            {
                tableByteArray = createDesignBlockFromTablesCol(out designCrc);
            }
            List<byte> dataChunk = new List<byte>();
            // Data section: CRC, part-of-project size, design size, the part-of-project bytes, the
            // design, then 16 zero bytes that count toward the stored data size.
            dataChunk.AddRange(BitConverter.GetBytes(designCrc));
            List<byte> defaultValuesList = new List<byte>();           
            foreach (Table tbl in Tables)
            {                
                // The true flag collects the part-of-project values, which go in the slot the
                // loader reads as the part-of-project block.
                defaultValuesList.AddRange(tbl.GetBinaryDataFromCells(0, 0, tbl.Rows.Count() - 1, tbl.Columns.Count() - 1, true, false));
            }

            dataChunk.AddRange(BitConverter.GetBytes(defaultValuesList.Count()));
            dataChunk.AddRange(BitConverter.GetBytes(tableByteArray.Length));
            dataChunk.AddRange(defaultValuesList);
            dataChunk.AddRange(tableByteArray);
            dataChunk.AddRange(new byte[16]);
            retByteArray.AddRange(BitConverter.GetBytes(dataChunk.Count()));
            while (retByteArray.Count() < 16)
                retByteArray.Add(0xFF);
            retByteArray.AddRange(dataChunk);
            
            if (retByteArray.Count() % 508 != 0)
            {
                retByteArray.AddRange(new byte[508 - (retByteArray.Count() % 508)]);
            }

            int prevCount = retByteArray.Count();
            foreach (Table tbl in Tables)
            {             
                retByteArray.AddRange(tbl.GetBinaryDataFromCells(0, 0, tbl.Rows.Count() - 1, tbl.Columns.Count() - 1, false, false));
            }
            // The value region is padded so it takes 120 × 1024 = 122,880 bytes.
            if (retByteArray.Count() - prevCount != 120 * 1024)
            {
                retByteArray.AddRange(new byte[120 * 1024 - (retByteArray.Count() - prevCount)]);
            }
            // Make sure 512 align too - Steps toward UDT
            if (retByteArray.Count() % 508 != 0)
            {
                retByteArray.AddRange(new byte[508 - (retByteArray.Count() % 508)]);
            }
            int chunk = retByteArray.Count()/508;
            byte[] cloneRetByteArray = retByteArray.ToArray();
            retByteArray.Clear(); 

            for (int i = 0; i < chunk; i++)
            {
                byte[] representArray = new byte[512];
                Array.Copy(cloneRetByteArray, (i * 508), representArray, 4, 508);
                // The first four bytes are still zero, so this checksum equals the sum over the
                // 508-byte payload, which is what stripChecksumsFromSdFileBinaryData checks.
                int crc = calcChecksum(representArray);
                byte[] crcArray = BitConverter.GetBytes(crc);
                Array.Copy(crcArray, 0, representArray, 0, 4);
                retByteArray.AddRange(representArray);
            }
            try
            {
                File.WriteAllBytes(filepath, retByteArray.ToArray());
            }
            catch (Exception ex)
            {
                throw new DataTablesExceptions("Could not save tables into file '" + filepath + "'. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.FileIOException);  
            }           
        }

        /// <summary>
        /// Builds an uncompressed design block from the XML structure in the same layout as
        /// createDesignBlockFromTablesCol, compresses it and pads it to even length, and builds the
        /// tables from it with createTablesColFromDesignBlock. It then sets each field from Row,
        /// Cell and Field elements by position. The block and its CRC are kept, so the set can be
        /// saved to FDT or XML again. Any parse failure becomes CorruptedFile.
        /// </summary>
        private void loadTablesFromXmlFile(string filepath)
        {
            XmlDocument xmldoc = new XmlDocument();
            // With a null resolver, XmlDocument does not fetch external DTDs or entities while
            // loading.
            xmldoc.XmlResolver = null;
            List<byte> retByteArray = new List<byte>();
            int tableInfoOffset;
            int currentOffset;
            byte[] tempByteArray;
            string tablesNames = "";
            try
            {
                xmldoc.Load(filepath);
            }
            catch (Exception ex)
            {
                throw new DataTablesExceptions("Could not open file: '" + filepath + "' Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.FileIOException);
            }

            try
            {
                // GetElementsByTagName searches all descendants, so every Table element in the
                // document counts, in document order.
                XmlNodeList tablesList = xmldoc.GetElementsByTagName("Table");                
                tempByteArray = new byte[tablesList.Count * 4 + 10];
                tempByteArray[0] = (byte)tablesList.Count;
                retByteArray.AddRange(tempByteArray);
                tableInfoOffset = 10;
                currentOffset = (tablesList.Count * 4) + 10;
                foreach (XmlElement table in tablesList)
                {
                    List<byte> tableByteArray = new List<byte>();
                    tableByteArray.AddRange(BitConverter.GetBytes(Convert.ToInt16(table.Attributes["ColumnsCount"].Value)));
                    tableByteArray.AddRange(BitConverter.GetBytes(Convert.ToInt16(table.Attributes["Key"].Value)));
                    tableByteArray.AddRange(BitConverter.GetBytes(Convert.ToInt16(table.Attributes["RowsCount"].Value)));
                    tablesNames += table.Attributes["Name"].Value + '\0';
                    XmlNodeList columnsList = table.GetElementsByTagName("Column");
                    foreach (XmlElement column in columnsList)
                    {
                        List<byte> columnsByteArray = new List<byte>();
                        columnsByteArray.AddRange(new byte[2]);
                        FieldType fldType = (FieldType)Enum.Parse(typeof(FieldType), column.Attributes["FieldType"].Value);
                        Int16 fieldsCount = Convert.ToInt16(column.Attributes["FieldsCount"].Value);
                        // For non-string types the byte size is the bit size times the field
                        // count, rounded up to whole bytes. Example: a 12-bit total becomes 16
                        // bits, so 2 bytes. String columns use StringLength as the size.
                        Int16 fieldSize = (Int16)(Evteria.DataTables.Columns.Column.GetFieldTypeSizeInBits(fldType) * fieldsCount);
                        Int16 strLength = Convert.ToInt16(column.Attributes["StringLength"].Value);
                        if (fldType == FieldType.String)
                        {
                            fieldSize = strLength;
                        }
                        else
                        {
                            if (fieldSize % 8 != 0)
                            {
                                fieldSize += (Int16)(8 - (fieldSize % 8));
                            }
                            fieldSize /= 8;
                        }
                        columnsByteArray.AddRange(BitConverter.GetBytes((short)fldType));
                        columnsByteArray.AddRange(BitConverter.GetBytes((short)fieldSize));
                        columnsByteArray.AddRange(BitConverter.GetBytes((short)fieldsCount));
                        columnsByteArray.AddRange(BitConverter.GetBytes(Convert.ToInt16(column.Attributes["Key"].Value)));      
                        columnsByteArray.AddRange(BitConverter.GetBytes(strLength));
                        bool readOnly = Convert.ToBoolean(column.Attributes["ReadOnly"].Value);
                        bool partOfProject = Convert.ToBoolean(column.Attributes["PartOfProject"].Value);
                        columnsByteArray.Add((byte)((readOnly) ? 1 : 0));
                        columnsByteArray.Add((byte)((partOfProject) ? 1 : 0));
                        FormatView formatView = (FormatView)Enum.Parse(typeof(FormatView), column.Attributes["FormatView"].Value);
                        columnsByteArray.AddRange(BitConverter.GetBytes((short)formatView));
                        columnsByteArray.AddRange(new byte[2]); // Stam
                        tempByteArray = new byte[8];
                        // Limits are parsed unsigned for UInt32 and signed otherwise, as the
                        // binary readers expect.
                        if (fldType != FieldType.UInt32)
                        {
                            int minValue = Convert.ToInt32(column.Attributes["MinValue"].Value);
                            int maxValue = Convert.ToInt32(column.Attributes["MaxValue"].Value);
                            Array.Copy(BitConverter.GetBytes(minValue), 0, tempByteArray, 0, 4);
                            Array.Copy(BitConverter.GetBytes(maxValue), 0, tempByteArray, 4, 4);
                        }
                        else
                        {
                            uint minValue = Convert.ToUInt32(column.Attributes["MinValue"].Value);
                            uint maxValue = Convert.ToUInt32(column.Attributes["MaxValue"].Value);
                            Array.Copy(BitConverter.GetBytes(minValue), 0, tempByteArray, 0, 4);
                            Array.Copy(BitConverter.GetBytes(maxValue), 0, tempByteArray, 4, 4);
                        }
                        columnsByteArray.AddRange(tempByteArray);
                        tablesNames += column.Attributes["Name"].Value + '\0';
                        XmlNodeList fieldDescriptionList = column.GetElementsByTagName("Description");
                        foreach (XmlElement description in fieldDescriptionList)
                        {
                            tablesNames = tablesNames + description.Attributes["Name"].Value + '\0';
                        }
                        tableByteArray.AddRange(columnsByteArray);
                    }
                    retByteArray.AddRange(tableByteArray);
                    retByteArray[tableInfoOffset] = (byte)(currentOffset % 256);
                    retByteArray[tableInfoOffset + 1] = (byte)(currentOffset / 256);
                    retByteArray[tableInfoOffset + 2] = (byte)(tableByteArray.Count() % 256);
                    retByteArray[tableInfoOffset + 3] = (byte)(tableByteArray.Count() / 256);
                    tableInfoOffset += 4;
                    currentOffset += tableByteArray.Count();
                }
                // The CRC is taken before the names offset, the names size and the names are
                // added, the same stage used in createDesignBlockFromTablesCol.
                int crc32 = CalcCrc(retByteArray.ToArray());
                retByteArray.RemoveRange(5, 4);
                retByteArray.InsertRange(5, BitConverter.GetBytes(crc32));

                retByteArray[1] = (byte)(currentOffset % 256);
                retByteArray[2] = (byte)(currentOffset / 256);
                retByteArray[3] = (byte)(tablesNames.Length % 256);
                retByteArray[4] = (byte)(tablesNames.Length / 256);
                // Compress
                retByteArray.Add(1);
                tempByteArray = Encoding.Default.GetBytes(tablesNames);
                retByteArray.AddRange(tempByteArray);
                tempByteArray = CompressData(retByteArray.ToArray());
                retByteArray.Clear();
                retByteArray.AddRange(tempByteArray);
                // Odd compressed output gets a zero byte, which UnCompressDataSafe handles when
                // the block is read back.
                if (tempByteArray.Length % 2 != 0)
                {
                    retByteArray.Add(0);
                }
                createTablesColFromDesignBlock(retByteArray.ToArray());
                // Now fill values from xml
                int tableIndex = 0;
                foreach (XmlElement table in tablesList)
                {
                    int rowIndex = 0;
                    XmlNodeList rowsList = table.GetElementsByTagName("Row");
                    foreach (XmlElement row in rowsList)
                    {
                        int colIndex = 0;
                        XmlNodeList cellList = row.GetElementsByTagName("Cell");
                        foreach (XmlElement cell in cellList)
                        {
                            int fieldIndex = 0;
                            XmlNodeList fieldList = cell.GetElementsByTagName("Field");
                            foreach (XmlElement field in fieldList)
                            {
                                // Values are set by table, row, cell and field position, so the
                                // XML must list them in the same order as the design.
                                Tables[tableIndex].Cells[rowIndex, colIndex].Fields[fieldIndex].ValueInternal = field.Attributes["Value"].Value;
                                fieldIndex++;
                            }                            
                            colIndex++;
                        }                        
                        rowIndex++;
                    }
                    tableIndex++;
                }              
                m_DesignBlock = retByteArray.ToArray();
                m_DesignCrc = crc32;
            }
            catch (Exception ex)
            {
                throw new DataTablesExceptions("Could load tables from XML, file might be corrupted or in wrong format. Details:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.CorruptedFile);
            }            
        }

        /// <summary>
        /// Only a stored design block can be exported, and UDT-sourced sets are refused.
        /// </summary>
        private void saveTablesIntoXmlFile(string filepath)
        {
            if (m_udtHeaders.Count != 0)
                throw new DataTablesExceptions("XML file cannot be created from a UDT file", DataTablesExceptions.DataTablesException.OperantionNotValid);

            if (m_DesignBlock.Length > 0)
            {
                createXmlFromDesignBlock(filepath);
            }
            else
            {
                throw new DataTablesExceptions("Could not save tables into XML, crucial data is missing", DataTablesExceptions.DataTablesException.UnexpectedError);
            }
        }
        
        /// <summary>
        /// Writes the stored design back out as XML with the element and attribute names
        /// loadTablesFromXmlFile reads, then adds each cell's current field values under Rows.
        /// Tables, columns and names come from the design block, walked with the same word order as
        /// createTablesColFromDesignBlock.
        /// </summary>
        private void createXmlFromDesignBlock(string filepath)
        {

            try
            {
                XElement rootElement = new XElement("DataTables");
                XElement tablesRoot = new XElement("Tables");
                rootElement.Add(tablesRoot);
                byte[] uncompressedByteArray = UnCompressDataSafe(m_DesignBlock);
                int tablesCount = uncompressedByteArray[0];
                int nameOffset = BitConverter.ToUInt16(uncompressedByteArray, 1);
                int namesSize = BitConverter.ToUInt16(uncompressedByteArray, 3);
                byte[] namesByteArray = new byte[namesSize];
               
                //Copy names array
                string[] words;
                if (uncompressedByteArray[nameOffset] == 1)
                {
                    Array.Copy(uncompressedByteArray, nameOffset + 1, namesByteArray, 0, namesSize);
                    string txt = Encoding.Default.GetString(namesByteArray);
                    words = txt.Split('\0');
                }
                else
                {
                    Array.Copy(uncompressedByteArray, nameOffset, namesByteArray, 0, namesSize);
                    string txt = Encoding.Unicode.GetString(namesByteArray);
                    words = txt.Split('\0');
                }

                int currWordIdx = 0;
                int currentOffset = 10;
                // Iterate Tables
                for (int i = 0; i < tablesCount; i++)
                {
                    XElement tableElement = new XElement("Table");
                    tablesRoot.Add(tableElement);
                    //Get Table Info offset and size
                    int tableInfoOffset = BitConverter.ToUInt16(uncompressedByteArray, currentOffset);
                    currentOffset += 2;
                    int tableInfoSize = BitConverter.ToUInt16(uncompressedByteArray, currentOffset);
                    currentOffset += 2;
                    byte[] tableByteArray = new byte[tableInfoSize];
                    Array.Copy(uncompressedByteArray, tableInfoOffset, tableByteArray, 0, tableByteArray.Length);
                    
                    int columnsCount = BitConverter.ToUInt16(tableByteArray, 0);
                    XAttribute attribute = new XAttribute("ColumnsCount", columnsCount);
                    tableElement.Add(attribute);
                    int tableKey = BitConverter.ToUInt16(tableByteArray, 2);
                    attribute = new XAttribute("Key", tableKey);
                    tableElement.Add(attribute);
                    int rowsCount = BitConverter.ToUInt16(tableByteArray, 4);
                    attribute = new XAttribute("RowsCount", rowsCount);
                    tableElement.Add(attribute);
                    string tableName = words[currWordIdx];
                    attribute = new XAttribute("Name", tableName);
                    tableElement.Add(attribute);

                    currWordIdx++;
                    // Iterate columns
                    int colInfoOffset = 6;
                    XElement columnsRoot = new XElement("Columns");
                    tableElement.Add(columnsRoot);
                    for (int j = 1; j <= columnsCount; j++)
                    {
                        
                        XElement columnElement = new XElement("Column");
                        columnsRoot.Add(columnElement);
                        byte[] columnByteArray = new byte[26];
                        Array.Copy(tableByteArray, colInfoOffset, columnByteArray, 0, columnByteArray.Length);
                        colInfoOffset += 26;
                        FieldType columnFieldType = (FieldType)BitConverter.ToUInt16(columnByteArray, 2);
                        attribute = new XAttribute("FieldType", columnFieldType.ToString());
                        columnElement.Add(attribute);
                        int fieldsCount = BitConverter.ToUInt16(columnByteArray, 6);
                        attribute = new XAttribute("FieldsCount", fieldsCount);
                        columnElement.Add(attribute);
                        int columnKey = BitConverter.ToUInt16(columnByteArray, 8);
                        attribute = new XAttribute("Key", columnKey);
                        columnElement.Add(attribute);
                        int stringLength = BitConverter.ToUInt16(columnByteArray, 10);
                        attribute = new XAttribute("StringLength", stringLength);
                        columnElement.Add(attribute);
                        bool readOnly = Convert.ToBoolean(columnByteArray[12]);
                        attribute = new XAttribute("ReadOnly", readOnly);
                        columnElement.Add(attribute);
                        bool partOfProject = Convert.ToBoolean(columnByteArray[13]);
                        attribute = new XAttribute("PartOfProject", partOfProject);
                        columnElement.Add(attribute);
                        FormatView formatView = (FormatView)columnByteArray[14];
                        attribute = new XAttribute("FormatView", formatView);
                        columnElement.Add(attribute);
                        if (columnFieldType != FieldType.UInt32)
                        {
                            int minValue = BitConverter.ToInt32(columnByteArray, 18);
                            int maxValue = BitConverter.ToInt32(columnByteArray, 22);
                            attribute = new XAttribute("MinValue", minValue);
                            columnElement.Add(attribute);
                            attribute = new XAttribute("MaxValue", maxValue);
                            columnElement.Add(attribute);
                        }
                        else
                        {
                            uint minValue = BitConverter.ToUInt32(columnByteArray, 18);
                            uint maxValue = BitConverter.ToUInt32(columnByteArray, 22);
                            attribute = new XAttribute("MinValue", minValue);
                            columnElement.Add(attribute);
                            attribute = new XAttribute("MaxValue", maxValue);
                            columnElement.Add(attribute);
                        }
                        string columnName = words[currWordIdx];
                        attribute = new XAttribute("Name", columnName);
                        columnElement.Add(attribute);
                        currWordIdx++;
                        XElement fieldDescriptionsRoot = new XElement("FieldsDescriptions");
                        columnElement.Add(fieldDescriptionsRoot);
                        if (fieldsCount > 0)
                        {
                            for (int fieldIndex = 0; fieldIndex < fieldsCount; fieldIndex++)
                            {
                                XElement fieldDescriptionElement = new XElement("Description");
                                fieldDescriptionsRoot.Add(fieldDescriptionElement);
                                attribute = new XAttribute("Name", words[currWordIdx]);
                                fieldDescriptionElement.Add(attribute);
                                currWordIdx++;
                            }
                        }                        
                    }
                    // Now Iterate rows
                    XElement rowsRoot = new XElement("Rows");
                    tableElement.Add(rowsRoot);
                    for (int rowIndex = 0; rowIndex < rowsCount; rowIndex++)
                    {
                        XElement rowElement = new XElement("Row");
                        rowsRoot.Add(rowElement);
                        XElement cellsRoot = new XElement("Cells");
                        rowElement.Add(cellsRoot);
                        for (int colIndex = 0; colIndex < columnsCount; colIndex++)
                        {
                            XElement cellElement = new XElement("Cell");
                            cellsRoot.Add(cellElement);                            
                            XElement fieldsRoot = new XElement("Fields");
                            cellElement.Add(fieldsRoot);
                            // Row and column counts come from the design block, while field counts
                            // and values come from the live table at the same position, so the two
                            // must agree.
                            for (int fieldIndex = 0; fieldIndex < Tables[i].Cells[rowIndex, colIndex].Fields.Count();fieldIndex++)
                            {
                                XElement fieldElement = new XElement("Field");
                                fieldsRoot.Add(fieldElement);
                                attribute = new XAttribute("Value", Tables[i].Cells[rowIndex, colIndex].Fields[fieldIndex].Value);
                                fieldElement.Add(attribute);
                            }
                        }
                    }
                }
                rootElement.Save(filepath);
            }
            catch (Exception ex)
            {
                throw new DataTablesExceptions("Could not save tables into XML, due to unexpected error. Defails:\r\n" + ex.Message, DataTablesExceptions.DataTablesException.UnexpectedError);
            }
        }

        /// <summary>
        /// Splits the data into 512-byte chunks, checks that each chunk's first four bytes equal
        /// calcChecksum of its 508-byte payload, and joins the payloads. Example: 1024 bytes give
        /// 1016. A mismatch throws CorruptedFile.
        /// </summary>
        private byte[] stripChecksumsFromSdFileBinaryData(byte[] binData)
        {
            int chunckSize = 512;
            int payloadSize = chunckSize - 4;
            int numChunks = binData.Length / chunckSize;
            byte[] strippedBinDataPayloads = new byte[numChunks * payloadSize];
            byte[] individualChunck = new byte[payloadSize];

            for (int chunkIndex = 0; chunkIndex < numChunks; chunkIndex++)
            {
                Array.Copy(binData, (chunkIndex * chunckSize) + 4, individualChunck, 0, payloadSize);

                int fileChecksum = BitConverter.ToInt32(binData, chunkIndex * chunckSize);
                int obtainedChecksum = this.calcChecksum(individualChunck);
                if (fileChecksum != obtainedChecksum)
                {
                    throw new DataTablesExceptions("Invalid Checksum in File", DataTablesExceptions.DataTablesException.CorruptedFile);                    
                }
                Array.Copy(individualChunck, 0, strippedBinDataPayloads, chunkIndex * payloadSize, payloadSize);
            }
            return strippedBinDataPayloads;
        }

        /// <summary>
        /// Adds the data as signed little-endian 16-bit words and keeps the low 24 bits of the
        /// total. Example: {0x01,0x00,0x02,0x00} gives 3, while {0xFF,0xFF} gives -1, masked to
        /// 0xFFFFFF. The length must be even, as the 508 and 512-byte buffers passed here are.
        /// </summary>
        private int calcChecksum(byte[] binData)
        {
            int retChecksum = 0;
            for (int currOffset = 0; currOffset < binData.Length; currOffset += 2)
            {
                retChecksum = retChecksum + BitConverter.ToInt16(binData, currOffset);
            }
            retChecksum = retChecksum & 0xFFFFFF;
            return retChecksum;
        }

        /// <summary>
        /// Builds a table's uncompressed per-table design from the table objects. The layout is a
        /// 2-byte info length, the column count, the key (left 0), the row count, 26-byte column
        /// records, then NUL-separated names with the last NUL removed.
        /// restoreTableFromUdtDesignBlock reads this layout.
        /// </summary>
        private byte[] getTableDesignBinData(Table table)
        {
            byte[] retByteArray = null;
            byte[] strByteArr = null;
            byte[] columnByteArray = new byte[table.Columns.Count() * 26];
            int columnsArrayOffset = 0;
            // Column keys are numbered 1, 2, 3 in column order instead of being taken from the
            // columns.
            short columnKey = 1;
            List<byte> tablesNames = new List<byte>();
            strByteArr = Encoding.Default.GetBytes(table.Name);
            tablesNames.AddRange(strByteArr);
            tablesNames.Add(0);

            retByteArray = new byte[8];
            Array.Copy(BitConverter.GetBytes((short)table.Columns.Count()), 0, retByteArray, 2, 2);
            Array.Copy(BitConverter.GetBytes((short)table.Rows.Count()), 0, retByteArray, 6, 2);
            //Build Columns Info
            foreach (Evteria.DataTables.Columns.Column column in table.Columns)
            {
                Array.Copy(BitConverter.GetBytes((short)column.Type), 0, columnByteArray, columnsArrayOffset + 2, 2);
                Array.Copy(BitConverter.GetBytes((short)column.Size()), 0, columnByteArray, columnsArrayOffset + 4, 2);
                Array.Copy(BitConverter.GetBytes((short)column.FieldsCount), 0, columnByteArray, columnsArrayOffset + 6, 2);
                Array.Copy(BitConverter.GetBytes(columnKey), 0, columnByteArray, columnsArrayOffset + 8, 2);
                if (column is Evteria.DataTables.Columns.ColumnString)
                {
                    Evteria.DataTables.Columns.ColumnString strCol = column as Evteria.DataTables.Columns.ColumnString;
                    Array.Copy(BitConverter.GetBytes((short)strCol.MaxLength), 0, columnByteArray, columnsArrayOffset + 10, 2);
                }
                else
                {
                    Array.Copy(BitConverter.GetBytes((short)(0)), 0, columnByteArray, columnsArrayOffset + 10, 2);
                }
                columnByteArray[columnsArrayOffset + 12] = (byte)((column.ReadOnly) ? 1 : 0);
                columnByteArray[columnsArrayOffset + 13] = (byte)((column.PartOfProject) ? 1 : 0);
                if (column is Evteria.DataTables.Columns.ColumnNumeric)
                {
                    Evteria.DataTables.Columns.ColumnNumeric numCol = (column as Evteria.DataTables.Columns.ColumnNumeric);
                    // Format view, minimum and maximum each take 4 bytes at record offsets 14, 18
                    // and 22.
                    Array.Copy(BitConverter.GetBytes((int)(numCol.FormatView)), 0, columnByteArray, columnsArrayOffset + 14, 4);
                    Array.Copy(BitConverter.GetBytes((int)numCol.Min), 0, columnByteArray, columnsArrayOffset + 18, 4);
                    Array.Copy(BitConverter.GetBytes((int)numCol.Max), 0, columnByteArray, columnsArrayOffset + 22, 4);
                }
                else
                {
                    Array.Copy(BitConverter.GetBytes(0), 0, columnByteArray, columnsArrayOffset + 14, 4);    //Format view
                    Array.Copy(BitConverter.GetBytes(0), 0, columnByteArray, columnsArrayOffset + 18, 4);    //Min value
                    Array.Copy(BitConverter.GetBytes(0), 0, columnByteArray, columnsArrayOffset + 22, 4);    //Max value
                }
                columnKey++;
                columnsArrayOffset = columnsArrayOffset + 26;
                strByteArr = Encoding.Default.GetBytes(column.Name);
                tablesNames.AddRange(strByteArr);
                tablesNames.Add(0);
                for (int i = 0; i < column.FieldsCount; i++)
                {
                    strByteArr = Encoding.Default.GetBytes(column.GetFieldDescription(i));
                    tablesNames.AddRange(strByteArr);
                    tablesNames.Add(0);
                }
            }
            tablesNames.RemoveAt(tablesNames.Count - 1);
            // Stored length counts the six info bytes after the length field plus the records.
            // Example: 2 columns give 8 - 2 + 52 = 58.
            Array.Copy(BitConverter.GetBytes((short)(retByteArray.Length - 2 + columnByteArray.Length)), 0, retByteArray, 0, 2);            
            List<byte> retVal = new List<byte>();
            retVal.AddRange(retByteArray);
            retVal.AddRange(columnByteArray);
            retVal.AddRange(tablesNames.ToArray());
            return retVal.ToArray();            
        }

        /// <summary>
        /// Builds the same per-table design as getTableDesignBinData, but copies the 26-byte column
        /// records and names from the compressed design block and keeps the table key stored there.
        /// It walks every table up to this table's position, because earlier tables' names must be
        /// used up to reach this one's words.
        /// </summary>
        private byte[] getTableDesignBinDataUsingDesignBlock(Table table, byte[] compressedDesignBlock)
        {
            byte[] retByteArray = null;
            byte[] strByteArr = null;
            byte[] columnByteArray = new byte[table.Columns.Count() * 26];
            int columnsArrayOffset = 0;
            List<byte> tablesNames = new List<byte>();
            
            int actualTableIndex = Tables.IndexOfKey(table.Name);
            
            byte[] uncompressedByteArray = UnCompressDataSafe(compressedDesignBlock);
            int nameOffset = BitConverter.ToUInt16(uncompressedByteArray, 1);
            int namesSize = BitConverter.ToUInt16(uncompressedByteArray, 3);
            byte[] namesByteArray = new byte[namesSize];

            //Copy names array
            string[] words;
            if (uncompressedByteArray[nameOffset] == 1)
            {
                Array.Copy(uncompressedByteArray, nameOffset + 1, namesByteArray, 0, namesSize);
                string txt = Encoding.Default.GetString(namesByteArray);
                words = txt.Split('\0');
            }
            else
            {
                Array.Copy(uncompressedByteArray, nameOffset, namesByteArray, 0, namesSize);
                string txt = Encoding.Unicode.GetString(namesByteArray);
                words = txt.Split('\0');
            }
            int currWordIdx = 0;
            int currentOffset = 10;
            // Earlier tables are parsed only to move the word index forward; output is collected
            // only when i reaches this table's position.
            for (int i = 0; i <= actualTableIndex; i++)
            {
                //Get Table Info offset and size
                int tableInfoOffset = BitConverter.ToUInt16(uncompressedByteArray, currentOffset);
                currentOffset += 2;
                int tableInfoSize = BitConverter.ToUInt16(uncompressedByteArray, currentOffset);
                currentOffset += 2;
                byte[] tableByteArray = new byte[tableInfoSize];
                Array.Copy(uncompressedByteArray, tableInfoOffset, tableByteArray, 0, tableByteArray.Length);
                int columnsCount = BitConverter.ToUInt16(tableByteArray, 0);
                int tableKey = BitConverter.ToUInt16(tableByteArray, 2);
                int rowsCount = BitConverter.ToUInt16(tableByteArray, 4);
                string tableName = words[currWordIdx];
                currWordIdx++;
                if (i == actualTableIndex)
                {
                    strByteArr = Encoding.Default.GetBytes(table.Name);
                    tablesNames.AddRange(strByteArr);
                    tablesNames.Add(0);

                    retByteArray = new byte[8];
                    Array.Copy(BitConverter.GetBytes((short)table.Columns.Count()), 0, retByteArray, 2, 2);
                    // The key comes from the design block, not from the table object.
                    Array.Copy(BitConverter.GetBytes((short)tableKey), 0, retByteArray, 4, 2);
                    Array.Copy(BitConverter.GetBytes((short)table.Rows.Count()), 0, retByteArray, 6, 2);
                }
                // Iterate columns
                int colInfoOffset = 6;
                for (int j = 1; j <= columnsCount; j++)
                {
                    byte[] currentColumnByteArray = new byte[26];
                    Array.Copy(tableByteArray, colInfoOffset, currentColumnByteArray, 0, currentColumnByteArray.Length);
                    colInfoOffset += 26;
                    FieldType columnFieldType = (FieldType)BitConverter.ToUInt16(currentColumnByteArray, 2);
                    int fieldsCount = BitConverter.ToUInt16(currentColumnByteArray, 6);
                    int colKey = BitConverter.ToUInt16(currentColumnByteArray, 8);
                    int strLength = BitConverter.ToUInt16(currentColumnByteArray, 10);
                    bool readOnly = Convert.ToBoolean(currentColumnByteArray[12]);
                    bool partOfProject = Convert.ToBoolean(currentColumnByteArray[13]);
                    string columnName = words[currWordIdx];
                    currWordIdx++;
                    if (i == actualTableIndex)
                    {
                        // The stored record is copied whole, so the type, limits and flags written
                        // back are the ones from the design.
                        Array.Copy(currentColumnByteArray, 0, columnByteArray, columnsArrayOffset, 26);
                        columnsArrayOffset = columnsArrayOffset + 26;
                        strByteArr = Encoding.Default.GetBytes(columnName);
                        tablesNames.AddRange(strByteArr);
                        tablesNames.Add(0);
                    }

                    if (fieldsCount > 0)
                    {
                        for (int fieldIndex = 0; fieldIndex < fieldsCount; fieldIndex++)
                        {
                            string fieldDescription = words[currWordIdx];
                            currWordIdx++;
                            if (i == actualTableIndex)
                            {
                                strByteArr = Encoding.Default.GetBytes(fieldDescription);
                                tablesNames.AddRange(strByteArr);
                                tablesNames.Add(0);
                            }
                        }
                    }
                }
            }
            tablesNames.RemoveAt(tablesNames.Count - 1);
            Array.Copy(BitConverter.GetBytes((short)(retByteArray.Length - 2 + columnByteArray.Length)), 0, retByteArray, 0, 2);
            List<byte> retVal = new List<byte>();
            retVal.AddRange(retByteArray);
            retVal.AddRange(columnByteArray);
            retVal.AddRange(tablesNames.ToArray());
            return retVal.ToArray();        
        }

        #endregion

        #region inner classes and structs
        /// <summary>
        /// Its constructor assigns the compression library's license key; the static m_Licenser
        /// field makes this happen when the type is initialized, before any compression call.
        /// </summary>
        private class ComponentsLicenser
        {
          public ComponentsLicenser()
          {
            Licenser.LicenseKey = ("<XCEED_LICENSE_KEY>");
          }
        }
        /// <summary>
        /// Identity of a UDT header, used to tell a continuation of an already loaded table from a
        /// different table that has the same composite name.
        /// </summary>
        private struct UdtTableInformation
        {
            public UInt32 UniqueNumber;
            public int DesignCrc;
            public string KeyString;

            /// <summary>
            /// Two headers match only when design CRC, key text and unique number are all equal;
            /// strings are compared by value.
            /// </summary>
            public static bool operator ==(UdtTableInformation t1, UdtTableInformation t2)
            {
                return ((t1.DesignCrc == t2.DesignCrc) && (t1.KeyString == t2.KeyString) && (t1.UniqueNumber == t2.UniqueNumber));
            }

            public static bool operator !=(UdtTableInformation t1, UdtTableInformation t2)
            {
                return !(t1 == t2);
            }
        }
        #endregion
        }
}
