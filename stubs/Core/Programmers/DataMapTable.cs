// Замена внешней сборки Core: таблица строк, в байты которых упаковываются поля (столбцы) по битам.
namespace Core.Programmers
{
    using System;

    public enum DataMapType
    {
        Rows
    }

    public abstract class DataMapTable
    {
        private DataMapColumn[] columns = new DataMapColumn[0];
        private readonly DataMapRow[] rowsArray;

        protected DataMapTable(DataMapType type, int rowSize, int tableOffset, int rows)
        {
            RowSize = rowSize;
            rowsArray = new DataMapRow[rows];
        }

        internal int RowSize { get; }

        /// <summary>
        /// Столбец занимает весь байт byteIndex (wholeByte = 1) или bitWidth бит с бита bitOffset,
        /// считая от младшего.
        /// </summary>
        protected void SetColumn(int column, int wholeByte, int bitWidth, int byteIndex, int bitOffset)
        {
            if (column >= columns.Length)
            {
                Array.Resize(ref columns, column + 1);
            }

            columns[column] = wholeByte == 1 ? new DataMapColumn(byteIndex, 8, 0) : new DataMapColumn(byteIndex, bitWidth, bitOffset);
        }

        public void SetRow(int index, DataMapRow row) => rowsArray[index] = row;

        internal DataMapColumn GetColumn(int column) => columns[column];

        public abstract byte[] GetMap();

        public abstract void SetMap(byte[] arr);
    }

    public class DataMapRow
    {
        private readonly DataMapTable owner;

        public DataMapRow(DataMapTable owner)
        {
            this.owner = owner;
            Data = new byte[owner.RowSize];
        }

        public byte[] Data { get; }

        public DataMapItem GetItem(int column) => new DataMapItem(Data, owner.GetColumn(column));

        /// <summary>
        /// Заменяет байты строки байтами raw.
        /// </summary>
        public void SetMap(byte[] raw) => Array.Copy(raw, Data, Math.Min(raw.Length, Data.Length));
    }

    /// <summary>
    /// Значение одного столбца в строке.
    /// </summary>
    public class DataMapItem
    {
        private readonly byte[] data;
        private readonly DataMapColumn column;

        internal DataMapItem(byte[] data, DataMapColumn column)
        {
            this.data = data;
            this.column = column;
        }

        /// <summary>
        /// Записывает младшие биты значения в биты столбца, не трогая соседние.
        /// </summary>
        public void SetValue(byte value)
        {
            var mask = ((1 << column.BitWidth) - 1) << column.BitOffset;
            data[column.ByteIndex] = (byte)((data[column.ByteIndex] & ~mask) | ((value << column.BitOffset) & mask));
        }
    }

    internal class DataMapColumn
    {
        public DataMapColumn(int byteIndex, int bitWidth, int bitOffset)
        {
            ByteIndex = byteIndex;
            BitWidth = bitWidth;
            BitOffset = bitOffset;
        }

        public int ByteIndex { get; }

        public int BitWidth { get; }

        public int BitOffset { get; }
    }
}
