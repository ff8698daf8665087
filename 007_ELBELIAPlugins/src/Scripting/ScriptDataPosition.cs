/*
 * Wraps a DataPosition so script code can read its range, row, sequence number, observer and ids
 * through snake_case property names. Each property reads from the wrapped object on every access,
 * so values reflect its current state, and nothing can be set through this wrapper.
 */
using ELBELIA.Devices;
using System;

namespace ELBELIA.Plugins.Scripting
{
    public class ScriptDataPosition
    {
        /// <summary>
        /// Never null: the constructor throws ArgumentNullException otherwise, so the getters need
        /// no null check.
        /// </summary>
        private readonly DataPosition _dataPosition;


        public ScriptDataPosition(DataPosition dataPosition)
        {
            if (dataPosition is null)
            {
                throw new ArgumentNullException(nameof(dataPosition));
            }

            this._dataPosition = dataPosition;
        }

        public string display_range
        {
            get
            {
                return this._dataPosition.DisplayRange;
            }
        }

        public string display_row
        {
            get
            {
                return this._dataPosition.DisplayRow;
            }
        }

        public int range
        {
            get
            {
                return this._dataPosition.Range;
            }
        }

        public int row
        {
            get
            {
                return this._dataPosition.Row;
            }
        }

        public int sequence_number
        {
            get
            {
                return this._dataPosition.SequenceNumber;
            }
        }

        public int observer
        {
            get
            {
                return this._dataPosition.Observer;
            }
        }

        public string id1
        {
            get
            {
                return this._dataPosition.Id1;
            }
        }

        public string id2
        {
            get
            {
                return this._dataPosition.Id2;
            }
        }

        public string id3
        {
            get
            {
                return this._dataPosition.Id3;
            }
        }
    }
}
