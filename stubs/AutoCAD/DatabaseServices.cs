// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices: only the members that the add-in calls,
// over a drawing kept in memory. Drawings are read from a plain text form (see Database.ReadDwgFile).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }
    public enum AnnotativeStates { NotApplicable, False, True }
    public enum CellAlignment { MiddleLeft, MiddleCenter }
    public enum TableCopyOptions { CopyDataTypeAndFormat }
    public enum ParseOption { None }

    public struct ObjectId
    {
        readonly DBObject obj;
        internal ObjectId(DBObject obj) { this.obj = obj; }
        /// <summary>
        /// Hands back the object whatever the open mode and with no transaction, whereas AutoCAD's
        /// ObjectId.GetObject needs an active top transaction and opens the object in that mode.
        /// </summary>
        public DBObject GetObject(OpenMode mode) { return obj; }
    }

    public class DBObject : IDisposable
    {
        public ObjectId ObjectId { get { return new ObjectId(this); } }
        public void Dispose() { }
    }

    public class Entity : DBObject
    {
        internal BlockTableRecord Owner;
    }

    public class Database : IDisposable
    {
        readonly BlockTable blocks = new BlockTable();
        readonly DBDictionary tableStyles = new DBDictionary();

        /// <summary>
        /// Both arguments are ignored and the drawing starts with model space only, whereas AutoCAD
        /// with buildDefaultDrawing set also creates paper space, layer 0 and the other default
        /// table entries.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            blocks.Add(new BlockTableRecord(BlockTableRecord.ModelSpace));
        }

        public ObjectId BlockTableId { get { return blocks.ObjectId; } }
        public ObjectId CurrentSpaceId { get { return blocks[BlockTableRecord.ModelSpace]; } }
        public ObjectId TableStyleDictionaryId { get { return tableStyles.ObjectId; } }
        public bool AnnotativeDwg { get { return false; } }
        public TransactionManager TransactionManager { get { return new TransactionManager(); } }

        /// <summary>
        /// Reads a drawing in the stand-in's text form, one definition a line ('#' starts a comment):
        /// BLOCK;name;attribute tag;...;Property=value0|value1|... and TABLESTYLE;name;rows;columns.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare mode, bool allowCPConversion, string password)
        {
            foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                string[] fields = line.Split('#')[0].Trim().Split(';');
                if (fields[0] == "BLOCK")
                {
                    BlockTableRecord btr = new BlockTableRecord(fields[1]);
                    foreach (string field in fields.Skip(2))
                    {
                        string[] property = field.Split('=');
                        if (property.Length == 2)
                            btr.DynamicProperties.Add(new DynamicBlockReferenceProperty(property[0], property[1].Split('|')));
                        else
                            btr.AppendEntity(new AttributeDefinition { Tag = field });
                    }
                    blocks.Add(btr);
                }
                else if (fields[0] == "TABLESTYLE")
                    tableStyles.Add(fields[1], new TableStyle(new TableTemplate(int.Parse(fields[2]), int.Parse(fields[3]))));
                else if (fields[0] != "")
                    throw new InvalidDataException("Unknown definition: " + line);
            }
        }

        /// <summary>
        /// Adds the block definition <paramref name="blockName"/> for the source drawing and brings in the
        /// source's block definitions and table styles; names this drawing has already are kept.
        /// </summary>
        public ObjectId Insert(string blockName, Database source, bool preserveSourceDatabase)
        {
            // The new definition is left empty here, whereas AutoCAD's Database.Insert fills it
            // with the source drawing's model space entities.
            blocks.Add(new BlockTableRecord(blockName));
            foreach (BlockTableRecord btr in source.blocks.Records)
                blocks.Add(btr);
            foreach (KeyValuePair<string, TableStyle> style in source.tableStyles.Entries)
                tableStyles.Add(style.Key, style.Value);
            return blocks[blockName];
        }

        public void Dispose() { }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() { return new Transaction(); }
    }

    /// <summary>Disposed without Commit, it takes back the entities added in it.</summary>
    public class Transaction : IDisposable
    {
        readonly List<DBObject> added = new List<DBObject>();
        bool committed;

        public DBObject GetObject(ObjectId id, OpenMode mode) { return id.GetObject(mode); }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { added.Add(obj); }
        public void Commit() { committed = true; }

        /// <summary>
        /// Only entities appended to a block record through this transaction are taken back; an
        /// AutoCAD abort also undoes other changes made in it, such as property values set on
        /// objects opened for write.
        /// </summary>
        public void Dispose()
        {
            if (committed) return;
            foreach (Entity entity in added.OfType<Entity>())
                if (entity.Owner != null) entity.Owner.Remove(entity);
        }
    }

    public class BlockTable : DBObject
    {
        readonly Dictionary<string, BlockTableRecord> records = new Dictionary<string, BlockTableRecord>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Throws KeyNotFoundException for a name that the drawing lacks.</summary>
        public ObjectId this[string name] { get { return records[name].ObjectId; } }
        internal IEnumerable<BlockTableRecord> Records { get { return records.Values; } }
        internal void Add(BlockTableRecord btr) { if (!records.ContainsKey(btr.Name)) records.Add(btr.Name, btr); }
    }

    public class BlockTableRecord : DBObject, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";
        readonly List<Entity> entities = new List<Entity>();
        internal readonly List<DynamicBlockReferenceProperty> DynamicProperties = new List<DynamicBlockReferenceProperty>();

        internal BlockTableRecord(string name) { Name = name; }
        public string Name { get; private set; }
        public AnnotativeStates Annotative { get; set; }

        public ObjectId AppendEntity(Entity entity)
        {
            entity.Owner = this;
            entities.Add(entity);
            return entity.ObjectId;
        }

        internal void Remove(Entity entity) { entities.Remove(entity); }

        public IEnumerator GetEnumerator()
        {
            return entities.Select(entity => entity.ObjectId).ToList().GetEnumerator();
        }
    }

    public class AttributeDefinition : Entity
    {
        public string Tag { get; set; }
        public bool Constant { get; set; }
    }

    public class AttributeReference : Entity
    {
        public string Tag { get; set; }
        public string TextString { get; set; }
        /// <summary>
        /// Copies only the tag, whereas AutoCAD also takes the definition's text, position and
        /// style and applies the transform.
        /// </summary>
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d transform) { Tag = definition.Tag; }
    }

    public class AttributeCollection : List<AttributeReference>
    {
        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            Add(attribute);
            return attribute.ObjectId;
        }
    }

    public class DynamicBlockReferenceProperty
    {
        readonly object[] allowedValues;

        public DynamicBlockReferenceProperty(string name, object[] allowedValues)
        {
            PropertyName = name;
            this.allowedValues = allowedValues;
            Value = allowedValues[0];
        }

        public string PropertyName { get; private set; }
        /// <summary>
        /// ReadOnly can be set here and Value takes anything, while in AutoCAD ReadOnly is get-only
        /// and a read-only property refuses a new value.
        /// </summary>
        public bool ReadOnly { get; set; }
        public object Value { get; set; }
        public object[] GetAllowedValues() { return (object[])allowedValues.Clone(); }
    }

    public class DynamicBlockReferencePropertyCollection : List<DynamicBlockReferenceProperty> { }

    public class BlockReference : Entity
    {
        readonly string name;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            BlockTableRecord definition = (BlockTableRecord)blockTableRecord.GetObject(OpenMode.ForRead);
            name = definition.Name;
            Position = position;
            AttributeCollection = new AttributeCollection();
            DynamicBlockReferencePropertyCollection = new DynamicBlockReferencePropertyCollection();
            foreach (DynamicBlockReferenceProperty p in definition.DynamicProperties)
                DynamicBlockReferencePropertyCollection.Add(new DynamicBlockReferenceProperty(p.PropertyName, p.GetAllowedValues()) { ReadOnly = p.ReadOnly, Value = p.Value });
        }

        public Point3d Position { get; set; }
        public Scale3d ScaleFactors { get; set; }
        public Matrix3d BlockTransform { get { return new Matrix3d(); } }
        public AttributeCollection AttributeCollection { get; private set; }
        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection { get; private set; }
        public bool IsDynamicBlock { get { return DynamicBlockReferencePropertyCollection.Count > 0; } }

        public override string ToString()
        {
            return name + " " + Position
                + string.Concat(AttributeCollection.Select(a => " " + a.Tag + "=" + a.TextString))
                + string.Concat(DynamicBlockReferencePropertyCollection.Select(p => " " + p.PropertyName + "=" + p.Value));
        }
    }

    public class Line : Entity
    {
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public string Linetype { get; set; }
        public double LinetypeScale { get; set; } = 1.0;

        public override string ToString()
        {
            return "Line " + StartPoint + " " + EndPoint + " " + Linetype + " " + LinetypeScale.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class DBDictionary : DBObject
    {
        readonly Dictionary<string, TableStyle> entries = new Dictionary<string, TableStyle>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string name) { return entries.ContainsKey(name); }
        public ObjectId GetAt(string name) { return entries[name].ObjectId; }
        internal IEnumerable<KeyValuePair<string, TableStyle>> Entries { get { return entries; } }
        internal void Add(string name, TableStyle style) { if (!entries.ContainsKey(name)) entries.Add(name, style); }
    }

    public class TableStyle : DBObject
    {
        readonly TableTemplate template;
        internal TableStyle(TableTemplate template) { this.template = template; }
        public ObjectId Template { get { return template.ObjectId; } }
    }

    public class TableTemplate : DBObject
    {
        internal readonly int Rows, Columns;
        internal TableTemplate(int rows, int columns) { Rows = rows; Columns = columns; }
    }

    public class Cell
    {
        public double TextHeight { get; set; }
        public CellAlignment Alignment { get; set; }
        public object Value { get; private set; }
        public void SetValue(object value, ParseOption option) { Value = value; }
    }

    public class Table : Entity
    {
        readonly List<List<Cell>> rows = new List<List<Cell>>();
        int columns;
        double columnWidth;

        public Point3d Position { get; set; }
        public Scale3d ScaleFactors { get; set; }
        /// <summary>Cells[row, column], as in AutoCAD.</summary>
        public Table Cells { get { return this; } }
        public Cell this[int row, int column] { get { return rows[row][column]; } }

        /// <summary>
        /// Only the template's row and column counts are taken, whereas AutoCAD's CopyFrom also
        /// brings over the template's formatting.
        /// </summary>
        public void CopyFrom(TableTemplate template, TableCopyOptions options) { SetSize(template.Rows, template.Columns); }
        public void GenerateLayout() { }
        public void SetColumnWidth(double width) { columnWidth = width; }

        /// <summary>Gives the table a new blank grid of that size.</summary>
        public void SetSize(int rowCount, int columnCount)
        {
            columns = columnCount;
            rows.Clear();
            InsertRows(0, 0, rowCount);
        }

        /// <summary>
        /// The height is ignored here, whereas AutoCAD gives the new rows that height.
        /// </summary>
        public void InsertRows(int row, double height, int count)
        {
            for (int i = 0; i < count; ++i)
                rows.Insert(row, Enumerable.Range(0, columns).Select(c => new Cell()).ToList());
        }

        public override string ToString()
        {
            return "Table " + Position + " " + rows.Count + "x" + columns + " column width " + columnWidth.ToString(CultureInfo.InvariantCulture)
                + string.Concat(rows.Select(row => "\n  | " + string.Join(" | ", row.Select(cell => cell.Value)) + " |"));
        }
    }
}
