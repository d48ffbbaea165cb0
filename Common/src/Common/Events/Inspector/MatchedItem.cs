using System.Text;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils.Xml;
using Caltavex.Utils.TextExtraction;
using System;
using Caltavex.Utils.Exceptions;
#pragma warning disable 1591

namespace Caltavex.Common.Events.Inspector
{
    /// <summary>
    /// This class represents a data item that was found
    ///  in a content by a recognition pattern. Contains the
    ///  item ID, pattern it was found with, the lexem and the
    ///  location it was found at.
    /// </summary>
    ////---------------------------------------------------------------------------
    public class MatchedItem
    {
        /// <summary>
        /// The pattern is not written by ToXml, so an item rebuilt by Parse always has a null
        /// Pattern.
        /// </summary>
        private IPattern pattern_; // pattern that detect item //
        private object _itemID;     // data item ID // 
        private string _lexem;    // actual found piece of text // 
        private int _length;
        private int _weight;    // item weight //
        private List<int> _locations = new List<int>(); // item locations in given text //
        /// <summary>
        /// Stays -1 when the XML omits the data item attribute, since Parse falls back to "-1".
        /// </summary>
        private int dataItemId_ = -1;

        private MatchedItem()
        {
        }

        public MatchedItem(object itemID, int itemWeight, IPattern pattern, int dataItemId, string lexem, int length, params int[] locations)
        {
            this.pattern_ = pattern;
            this.dataItemId_ = dataItemId;
            _itemID = itemID;
            _lexem = lexem;
            _length = length;
            _weight = itemWeight;
            _locations.AddRange(locations);
        }

        /// <summary>
        /// With writeLexem false the lexem, length and locations are replaced by "", "0" and "-1",
        /// so the found text never reaches the XML.
        /// </summary>
        public XmlElement ToXml(XmlDocument xDoc, bool writeLexem) // do we want to see the found data //
        {
            XmlElement ele = xDoc.CreateElement(Xml.ROOT_TAG);
            ele.SetAttributeValue(Xml.ITEMID_ATTR, _itemID.ToString());
            ele.SetAttributeValue(Xml.DATA_ITEM_ID_ATTR, this.dataItemId_.ToString());
            ele.SetAttributeValue(Xml.WEIGHT_ATTR, _weight.ToString());
            if (writeLexem)
            {
                ele.SetAttributeValue(Xml.LEXEM_ATTR, _lexem);
                ele.SetAttributeValue(Xml.LENGTH_ATTR, _length.ToString());

                StringBuilder sb = new StringBuilder(_locations.Count);
                foreach (int l in _locations)
                {
                    sb.Append(l + ",");
                }
                // Drops the trailing comma, e.g. locations 4 and 17 give "4,17". With no locations
                // the builder is empty and nothing is removed.
                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 1, 1);
                }

                ele.SetAttributeValue(Xml.LOCATION_ATTR, sb.ToString());
            }
            else
            {
                ele.SetAttributeValue(Xml.LEXEM_ATTR, String.Empty);
                ele.SetAttributeValue(Xml.LENGTH_ATTR, "0");
                ele.SetAttributeValue(Xml.LOCATION_ATTR, "-1");
            }
            return ele;
        }


        [ThrowsAttribute(typeof(FormatException), "Thrown if the string is not in the expected format")]
        public static MatchedItem Parse(XmlElement dataEle)
        {
            try
            {
                MatchedItem obj = new MatchedItem();
                // Optional attribute: a missing value becomes -1 rather than a failure.
                string piece = dataEle.GetAttributeValue(Xml.DATA_ITEM_ID_ATTR, "-1", false);
                obj.dataItemId_ = int.Parse(piece);

                piece = dataEle.GetAttributeValue(Xml.ITEMID_ATTR, true);
                // The ID is read back as an int whatever object type was written, so a non-numeric
                // ID cannot round-trip.
                obj._itemID = int.Parse(piece);

                piece = dataEle.GetAttributeValue(Xml.WEIGHT_ATTR, true);
                obj._weight = int.Parse(piece);

                obj._lexem = dataEle.GetAttributeValue(Xml.LEXEM_ATTR, true);

                // Length is optional for older data; when absent it stays 0.
                piece = dataEle.GetAttributeValue(Xml.LENGTH_ATTR, false);
                if (null != piece)
                {
                    obj._length = int.Parse(piece);
                }

                piece = dataEle.GetAttributeValue(Xml.LOCATION_ATTR, true);
                obj._locations = new List<int>();
                // Parses the comma list written by ToXml; "-1" from a lexem-less item yields a
                // single location of -1.
                string[] list = piece.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in list)
                {
                    obj._locations.Add(int.Parse(str));
                }

                return obj;
            }
            catch (Exception e)
            {
                // Every parse failure, including missing required attributes, surfaces as
                // FormatException with the inner message kept.
                throw new FormatException("The format of the data is invalid: " + e.Message);
            }
        }

        /// <summary>
        /// Add a location, to add an item that already exists
        /// in the stored results.
        /// </summary>
        /// <param name="location">The location to add.</param>
        public void AddLocation(int location)
        {
            _locations.Add(location);
        }

        public IPattern Pattern
        {
            get
            {
                return pattern_;
            }
        }

        public int DataItemId
        {
            get
            {
                return this.dataItemId_;
            }
        }

        /// <summary>
        /// Gets the item weight.
        /// </summary>
        public int Weight
        {
            get
            {
                return _weight;
            }
        }
        /// <summary>
        /// Gets the data item ID.
        /// </summary>
        public object ItemID
        {
            get
            {
                return _itemID;
            }
        }
        /// <summary>
        /// Gets the lexem found.
        /// </summary>
        public string Lexem
        {
            get
            {
                return _lexem;
            }
        }
        /// <summary>
        /// Gets the locations of the item found.
        /// </summary>
        public int[] Locations
        {
            get
            {
                // Returns a copy, so callers cannot change the stored locations.
                return _locations.ToArray();
            }
        }

        public int Length
        {
            get
            {
                return _length;
            }
        }

        /// <summary>
        /// XML names shared with other readers of the token element; changing a value breaks
        /// previously saved data.
        /// </summary>
        public abstract class Xml
        {
            public const string ROOT_TAG = "token";
            public const string DEFID_ATTR = "defid";
            public const string DEFREV_ATTR = "dedRev";
            public const string ITEMID_ATTR = "itemid";
            public const string DATA_ITEM_ID_ATTR = "dataitemid";
            public const string WEIGHT_ATTR = "totalWeight";
            public const string LEXEM_ATTR = "lexem";
            public const string LOCATION_ATTR = "location";
            public const string LENGTH_ATTR = "length";
        }
    }
}
