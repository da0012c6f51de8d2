/*
 * Holds a translation package in memory as a typed DataSet: five tables whose rows are read and
 * written through typed row classes, joined by four foreign-key relations. Each table class adds
 * its columns in InitClass and keeps them in fields, and each row class reads its columns through
 * those fields and the shared GetValue, which turns DBNull into an exception. The package
 * constructor adds all tables before the relations that join them. Every Clone override must call
 * InitVars afterwards, which finds the copied tables, columns and relations again by name and
 * points the cached fields at them.
 */
namespace de.dordato.tl
{
    using System;
    using System.Data;
    using System.Globalization;

    /// <summary>
    /// Typed DataSet of a .tlx translation package; ReadXml/WriteXml read and write the .tlx file.
    /// <para>
    /// TlProject holds the project (row 0 is the one the translators use); TlSems holds the sems
    /// (one meaning of a native text, key UID); TlTexts holds the text of a sem per locale;
    /// ClassifiedTexts maps the native texts of the project to sems; UnclassifiedTexts collects
    /// the texts that were asked for but have no sem yet.
    /// </para>
    /// Relations: TlSemsTlTexts and TlSemsClassifiedTexts (TlSems.UID to TlSem_UID) and
    /// TlProjectClassifiedTexts and TlProjectUnclassifiedTexts (TlProject.ProjectID to
    /// TlProject_ProjectID). Their constraints cascade, so changing a sem's UID or a project's ID
    /// carries the new value into the linked rows.
    /// </summary>
    [System.ComponentModel.DesignerCategory("code")]
    [System.ComponentModel.ToolboxItem(true)]
    public class TlxPackage : DataSet
    {
        /// <summary>
        /// Typed shortcuts to the tables in Tables, set by InitClass for a new package and by
        /// InitVars after a copy, so the properties below return this package's own tables.
        /// </summary>
        private TlProjectDataTable tableTlProject;
        private TlSemsDataTable tableTlSems;
        private TlTextsDataTable tableTlTexts;
        private ClassifiedTextsDataTable tableClassifiedTexts;
        private UnclassifiedTextsDataTable tableUnclassifiedTexts;

        /// <summary>
        /// The four relations built in InitClass; the row classes look relations up by name in
        /// Table.ParentRelations and ChildRelations rather than through these fields.
        /// </summary>
        private DataRelation relationTlSemsTlTexts;
        private DataRelation relationTlSemsClassifiedTexts;
        private DataRelation relationTlProjectClassifiedTexts;
        private DataRelation relationTlProjectUnclassifiedTexts;

        public TlxPackage()
        {
            // BeginInit and EndInit bracket the schema setup, so the package starts with five
            // tables, four relations and no rows.
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }

        /// <summary>
        /// The table properties return the cached fields, so they stay correct only while those
        /// fields match Tables, which is what InitVars restores after a copy.
        /// </summary>
        public TlProjectDataTable TlProject
        {
            get { return this.tableTlProject; }
        }

        public TlSemsDataTable TlSems
        {
            get { return this.tableTlSems; }
        }

        public TlTextsDataTable TlTexts
        {
            get { return this.tableTlTexts; }
        }

        public ClassifiedTextsDataTable ClassifiedTexts
        {
            get { return this.tableClassifiedTexts; }
        }

        public UnclassifiedTextsDataTable UnclassifiedTexts
        {
            get { return this.tableUnclassifiedTexts; }
        }

        /// <summary>
        /// A new, empty package with the same tables and relations (no rows).
        /// </summary>
        public override DataSet Clone()
        {
            // DataSet.Clone creates a TlxPackage, drops its tables and copies this schema into it;
            // the typed fields must then be pointed at the copied tables.
            TlxPackage cln = (TlxPackage) base.Clone();
            // Without this call the clone's typed properties would return the tables its own
            // constructor built, which DataSet.Clone has already removed from it.
            cln.InitVars();
            return cln;
        }

        /// <summary>
        /// Re-reads every typed field by name after a schema copy. The casts hold because
        /// DataSet.Clone copies each table as an instance of its own typed class. Each table's
        /// InitVars is called here because that copy does not go through the tables' overridden
        /// Clone. The names must match those given in InitClass and in the table constructors.
        /// </summary>
        internal void InitVars()
        {
            this.tableTlProject = (TlProjectDataTable) base.Tables["TlProject"];
            // A name not in Tables makes the indexer return null; the field then stays null and
            // that table's InitVars is skipped.
            if (this.tableTlProject != null)
            {
                this.tableTlProject.InitVars();
            }
            this.tableTlSems = (TlSemsDataTable) base.Tables["TlSems"];
            if (this.tableTlSems != null)
            {
                this.tableTlSems.InitVars();
            }
            this.tableTlTexts = (TlTextsDataTable) base.Tables["TlTexts"];
            if (this.tableTlTexts != null)
            {
                this.tableTlTexts.InitVars();
            }
            this.tableClassifiedTexts = (ClassifiedTextsDataTable) base.Tables["ClassifiedTexts"];
            if (this.tableClassifiedTexts != null)
            {
                this.tableClassifiedTexts.InitVars();
            }
            this.tableUnclassifiedTexts = (UnclassifiedTextsDataTable) base.Tables["UnclassifiedTexts"];
            if (this.tableUnclassifiedTexts != null)
            {
                this.tableUnclassifiedTexts.InitVars();
            }
            // A relation name not in Relations yields null, leaving the field null.
            this.relationTlSemsTlTexts = this.Relations["TlSemsTlTexts"];
            this.relationTlSemsClassifiedTexts = this.Relations["TlSemsClassifiedTexts"];
            this.relationTlProjectClassifiedTexts = this.Relations["TlProjectClassifiedTexts"];
            this.relationTlProjectUnclassifiedTexts = this.Relations["TlProjectUnclassifiedTexts"];
        }

        private void InitClass()
        {
            // WriteXml uses DataSetName as the root element name of the written file.
            this.DataSetName = "TlxPackage";
            // With the invariant culture, string comparison in constraints, sorting and Select
            // gives the same result on every machine, whatever the user's culture.
            this.Locale = CultureInfo.InvariantCulture;
            // Native texts and UIDs that differ only in case are different texts.
            this.CaseSensitive = true;
            // With constraints enforced, adding or changing a row that breaks a unique or foreign
            // key constraint throws at that moment.
            this.EnforceConstraints = true;

            // All five tables must be in Tables before any relation is added, because a
            // DataRelation needs its parent and child columns to belong to tables of the same
            // DataSet.
            this.tableTlProject = new TlProjectDataTable();
            base.Tables.Add(this.tableTlProject);
            this.tableTlSems = new TlSemsDataTable();
            base.Tables.Add(this.tableTlSems);
            this.tableTlTexts = new TlTextsDataTable();
            base.Tables.Add(this.tableTlTexts);
            this.tableClassifiedTexts = new ClassifiedTextsDataTable();
            base.Tables.Add(this.tableClassifiedTexts);
            this.tableUnclassifiedTexts = new UnclassifiedTextsDataTable();
            base.Tables.Add(this.tableUnclassifiedTexts);

            // The relations create the foreign key constraints; their update and delete rules
            // are Cascade.
            this.relationTlSemsTlTexts = new DataRelation("TlSemsTlTexts",
                new DataColumn[] { this.tableTlSems.UIDColumn },
                new DataColumn[] { this.tableTlTexts.TlSem_UIDColumn }, true);
            // Its foreign key makes adding a TlTexts row whose TlSem_UID names no sem throw
            // InvalidConstraintException; a null TlSem_UID is not checked.
            this.Relations.Add(this.relationTlSemsTlTexts);
            this.relationTlSemsClassifiedTexts = new DataRelation("TlSemsClassifiedTexts",
                new DataColumn[] { this.tableTlSems.UIDColumn },
                new DataColumn[] { this.tableClassifiedTexts.TlSem_UIDColumn }, true);
            // Same rule for ClassifiedTexts: its TlSem_UID must name an existing sem or be null.
            this.Relations.Add(this.relationTlSemsClassifiedTexts);
            // Creating the relation with constraints also adds a unique constraint on the parent
            // column when none exists. TlSems.UID already has TlSemsKey, but TlProject.ProjectID
            // gets one here, so a second TlProject row with the same ProjectID throws
            // ConstraintException.
            this.relationTlProjectClassifiedTexts = new DataRelation("TlProjectClassifiedTexts",
                new DataColumn[] { this.tableTlProject.ProjectIDColumn },
                new DataColumn[] { this.tableClassifiedTexts.TlProject_ProjectIDColumn }, true);
            this.Relations.Add(this.relationTlProjectClassifiedTexts);
            this.relationTlProjectUnclassifiedTexts = new DataRelation("TlProjectUnclassifiedTexts",
                new DataColumn[] { this.tableTlProject.ProjectIDColumn },
                new DataColumn[] { this.tableUnclassifiedTexts.TlProject_ProjectIDColumn }, true);
            // Deleting a TlProject row deletes its ClassifiedTexts and UnclassifiedTexts rows
            // through this relation and the one before it.
            this.Relations.Add(this.relationTlProjectUnclassifiedTexts);
        }

        /// <summary>
        /// Adds a string column to a table; every column may be null unless the caller says
        /// otherwise.
        /// </summary>
        private static DataColumn AddColumn(DataTable table, string sName, Type type)
        {
            // A null expression and MappingType.Element make this an ordinary stored column that
            // WriteXml writes as a child element of the row. AllowDBNull keeps its default of
            // true; in this package only TlSems.UID is set to refuse null.
            DataColumn column = new DataColumn(sName, type, null, MappingType.Element);
            table.Columns.Add(column);
            return column;
        }

        /// <summary>
        /// Reads a column of a typed row; a null value throws StrongTypingException, as in every
        /// typed DataSet (callers check the Is...Null methods first).
        /// </summary>
        private static object GetValue(DataRow row, DataColumn column)
        {
            // Casting DBNull.Value to string or short would throw InvalidCastException. This check
            // throws StrongTypingException naming column and table instead, e.g. "The value for
            // column 'Comment' in table 'TlTexts' is DBNull.".
            object value = row[column];
            if (value == DBNull.Value)
            {
                throw new StrongTypingException("The value for column '" + column.ColumnName +
                    "' in table '" + row.Table.TableName + "' is DBNull.", null);
            }
            return value;
        }

        #region TlProject
        /// <summary>
        /// Each table class follows one pattern: the constructor names the table and adds the
        /// columns, InitVars re-reads them after a copy, and the row factory overrides make every
        /// row of the table a typed row.
        /// </summary>
        public class TlProjectDataTable : DataTable
        {
            /// <summary>
            /// Column fields, filled by InitClass for a new table and by InitVars for a copied one;
            /// the row class reads and writes through them.
            /// </summary>
            private DataColumn columnProjectID;
            private DataColumn columnNativeLocale;
            private DataColumn columnTranslatedLocales;
            private DataColumn columnAttributes;
            private DataColumn columnSettings;

            public TlProjectDataTable()
            {
                // TableName is set first because InitVars and the relation lookups find this table
                // by that name.
                this.TableName = "TlProject";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            /// <summary>
            /// Internal so that TlxPackage.InitClass can build the relations on these columns and
            /// the row class can reach them.
            /// </summary>
            internal DataColumn ProjectIDColumn { get { return this.columnProjectID; } }
            internal DataColumn NativeLocaleColumn { get { return this.columnNativeLocale; } }
            internal DataColumn TranslatedLocalesColumn { get { return this.columnTranslatedLocales; } }
            internal DataColumn AttributesColumn { get { return this.columnAttributes; } }
            internal DataColumn SettingsColumn { get { return this.columnSettings; } }

            /// <summary>
            /// NewRow goes through NewRowFromBuilder, so the cast holds; the row stays detached
            /// until AddTlProjectRow.
            /// </summary>
            public TlProjectRow NewTlProjectRow()
            {
                return (TlProjectRow) this.NewRow();
            }

            public void AddTlProjectRow(TlProjectRow row)
            {
                // Rows.Add checks the constraints: a ProjectID already used by another row throws,
                // because the relations made ProjectID unique.
                this.Rows.Add(row);
            }

            public override DataTable Clone()
            {
                // base.Clone builds the copy through CreateInstance, drops the columns that
                // constructor added and copies this table's columns, so the column fields must be
                // read again by name.
                TlProjectDataTable cln = (TlProjectDataTable) base.Clone();
                cln.InitVars();
                return cln;
            }

            protected override DataTable CreateInstance()
            {
                // Lets DataTable.Clone create a TlProjectDataTable instead of a plain DataTable,
                // so the cast in Clone holds.
                return new TlProjectDataTable();
            }

            internal void InitVars()
            {
                this.columnProjectID = base.Columns["ProjectID"];
                this.columnNativeLocale = base.Columns["NativeLocale"];
                this.columnTranslatedLocales = base.Columns["TranslatedLocales"];
                this.columnAttributes = base.Columns["Attributes"];
                this.columnSettings = base.Columns["Settings"];
            }

            private void InitClass()
            {
                // Columns are added in this order, which is also the order of the elements
                // WriteXml writes for a row.
                this.columnProjectID = AddColumn(this, "ProjectID", typeof(string));
                this.columnNativeLocale = AddColumn(this, "NativeLocale", typeof(string));
                this.columnTranslatedLocales = AddColumn(this, "TranslatedLocales", typeof(string));
                this.columnAttributes = AddColumn(this, "Attributes", typeof(string));
                this.columnSettings = AddColumn(this, "Settings", typeof(string));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                // Every row this table creates, including rows ReadXml loads, is a TlProjectRow.
                return new TlProjectRow(builder);
            }

            protected override Type GetRowType()
            {
                // Gives the element type of the row arrays the table creates, such as those Select
                // and GetChildRows return.
                return typeof(TlProjectRow);
            }
        }

        /// <summary>
        /// Typed view of one project row; every getter goes through GetValue, so reading a column
        /// that holds DBNull throws StrongTypingException.
        /// </summary>
        public class TlProjectRow : DataRow
        {
            private TlProjectDataTable tableTlProject;

            internal TlProjectRow(DataRowBuilder rb) : base(rb)
            {
                // The owning table is cached once so every property can reach its column fields.
                this.tableTlProject = (TlProjectDataTable) this.Table;
            }

            /// <summary>
            /// A ProjectID already used by another project throws ConstraintException when set on a
            /// row in the table.
            /// </summary>
            public string ProjectID
            {
                get { return (string) GetValue(this, this.tableTlProject.ProjectIDColumn); }
                set { this[this.tableTlProject.ProjectIDColumn] = value; }
            }

            public string NativeLocale
            {
                get { return (string) GetValue(this, this.tableTlProject.NativeLocaleColumn); }
                set { this[this.tableTlProject.NativeLocaleColumn] = value; }
            }

            /// <summary>
            /// The locales of the package as a ';' list, e.g. "de;en".
            /// </summary>
            public string TranslatedLocales
            {
                // Returned as one string; splitting it at ';' is left to the caller.
                get { return (string) GetValue(this, this.tableTlProject.TranslatedLocalesColumn); }
                set { this[this.tableTlProject.TranslatedLocalesColumn] = value; }
            }

            public string Attributes
            {
                get { return (string) GetValue(this, this.tableTlProject.AttributesColumn); }
                set { this[this.tableTlProject.AttributesColumn] = value; }
            }

            public string Settings
            {
                get { return (string) GetValue(this, this.tableTlProject.SettingsColumn); }
                set { this[this.tableTlProject.SettingsColumn] = value; }
            }
        }
        #endregion TlProject

        #region TlSems
        /// <summary>
        /// Table of sems; the primary key on UID also makes Rows.Find work with a UID.
        /// </summary>
        public class TlSemsDataTable : DataTable
        {
            private DataColumn columnUID;
            private DataColumn columnNative;
            private DataColumn columnNativeLocale;
            private DataColumn columnAttributes;

            public TlSemsDataTable()
            {
                this.TableName = "TlSems";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal DataColumn UIDColumn { get { return this.columnUID; } }
            internal DataColumn NativeColumn { get { return this.columnNative; } }
            internal DataColumn NativeLocaleColumn { get { return this.columnNativeLocale; } }
            internal DataColumn AttributesColumn { get { return this.columnAttributes; } }

            public TlSemsRow NewTlSemsRow()
            {
                return (TlSemsRow) this.NewRow();
            }

            public void AddTlSemsRow(TlSemsRow row)
            {
                this.Rows.Add(row);
            }

            /// <summary>
            /// Rows.Remove deletes the row, and the cascade delete rule of TlSemsTlTexts and
            /// TlSemsClassifiedTexts deletes that sem's TlTexts and ClassifiedTexts rows with it.
            /// </summary>
            public void RemoveTlSemsRow(TlSemsRow row)
            {
                this.Rows.Remove(row);
            }

            public override DataTable Clone()
            {
                // Same rebinding of the column fields as in TlProjectDataTable.Clone.
                TlSemsDataTable cln = (TlSemsDataTable) base.Clone();
                cln.InitVars();
                return cln;
            }

            protected override DataTable CreateInstance()
            {
                return new TlSemsDataTable();
            }

            internal void InitVars()
            {
                this.columnUID = base.Columns["UID"];
                this.columnNative = base.Columns["Native"];
                this.columnNativeLocale = base.Columns["NativeLocale"];
                this.columnAttributes = base.Columns["Attributes"];
            }

            private void InitClass()
            {
                // UID is added before the constraint below, which needs the column to exist.
                this.columnUID = AddColumn(this, "UID", typeof(string));
                this.columnNative = AddColumn(this, "Native", typeof(string));
                this.columnNativeLocale = AddColumn(this, "NativeLocale", typeof(string));
                this.columnAttributes = AddColumn(this, "Attributes", typeof(string));
                // UID is the key of a sem.
                this.Constraints.Add(new UniqueConstraint("TlSemsKey", new DataColumn[] { this.columnUID }, true));
                // The constraint is marked as primary key by its last argument; with nulls refused
                // too, every sem needs a distinct non-null UID, compared case-sensitively, so "Ok"
                // and "OK" are two sems.
                this.columnUID.AllowDBNull = false;
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TlSemsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(TlSemsRow);
            }
        }

        /// <summary>
        /// Typed view of one sem row; apart from UID, its getters throw StrongTypingException on
        /// DBNull.
        /// </summary>
        public class TlSemsRow : DataRow
        {
            private TlSemsDataTable tableTlSems;

            internal TlSemsRow(DataRowBuilder rb) : base(rb)
            {
                this.tableTlSems = (TlSemsDataTable) this.Table;
            }

            /// <summary>
            /// Key of the sem; TlTexts and ClassifiedTexts follow a change (cascade).
            /// </summary>
            public string UID
            {
                // Read without GetValue, since the column refuses DBNull for rows in the table.
                get { return (string) this[this.tableTlSems.UIDColumn]; }
                // A UID already used by another sem throws ConstraintException.
                set { this[this.tableTlSems.UIDColumn] = value; }
            }

            public string Native
            {
                get { return (string) GetValue(this, this.tableTlSems.NativeColumn); }
                set { this[this.tableTlSems.NativeColumn] = value; }
            }

            public string NativeLocale
            {
                get { return (string) GetValue(this, this.tableTlSems.NativeLocaleColumn); }
                set { this[this.tableTlSems.NativeLocaleColumn] = value; }
            }

            /// <summary>
            /// Attributes of the sem as 'Name="value";' text.
            /// </summary>
            public string Attributes
            {
                get { return (string) GetValue(this, this.tableTlSems.AttributesColumn); }
                set { this[this.tableTlSems.AttributesColumn] = value; }
            }

            /// <summary>
            /// Call this before reading Native, whose getter throws instead of returning null.
            /// </summary>
            public bool IsNativeNull()
            {
                return this.IsNull(this.tableTlSems.NativeColumn);
            }

            /// <summary>
            /// The texts of this sem, one per locale.
            /// </summary>
            public TlTextsRow[] GetTlTextsRows()
            {
                // GetChildRows returns the rows of TlTexts whose TlSem_UID equals this UID, or an
                // empty array when there are none. The cast succeeds because TlTextsDataTable
                // overrides GetRowType, so the array is created as TlTextsRow[].
                return (TlTextsRow[]) this.GetChildRows(this.Table.ChildRelations["TlSemsTlTexts"]);
            }
        }
        #endregion TlSems

        #region TlTexts
        /// <summary>
        /// One row per text of a sem: TlSem_UID names the sem, Locale the language, and Status
        /// holds a TlTextStatus number.
        /// </summary>
        public class TlTextsDataTable : DataTable
        {
            private DataColumn columnTlSem_UID;
            private DataColumn columnLocale;
            private DataColumn columnText;
            private DataColumn columnComment;
            private DataColumn columnStatus;

            public TlTextsDataTable()
            {
                this.TableName = "TlTexts";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal DataColumn TlSem_UIDColumn { get { return this.columnTlSem_UID; } }
            internal DataColumn LocaleColumn { get { return this.columnLocale; } }
            internal DataColumn TextColumn { get { return this.columnText; } }
            internal DataColumn CommentColumn { get { return this.columnComment; } }
            internal DataColumn StatusColumn { get { return this.columnStatus; } }

            public TlTextsRow NewTlTextsRow()
            {
                return (TlTextsRow) this.NewRow();
            }

            /// <summary>
            /// Rows.Add checks the foreign key, so the row's TlSem_UID must name a sem already in
            /// TlSems or be null.
            /// </summary>
            public void AddTlTextsRow(TlTextsRow row)
            {
                this.Rows.Add(row);
            }

            public void RemoveTlTextsRow(TlTextsRow row)
            {
                this.Rows.Remove(row);
            }

            public override DataTable Clone()
            {
                // Same rebinding of the column fields as in TlProjectDataTable.Clone.
                TlTextsDataTable cln = (TlTextsDataTable) base.Clone();
                cln.InitVars();
                return cln;
            }

            protected override DataTable CreateInstance()
            {
                return new TlTextsDataTable();
            }

            internal void InitVars()
            {
                // The names must match those given in InitClass, otherwise the field stays null.
                this.columnTlSem_UID = base.Columns["TlSem_UID"];
                this.columnLocale = base.Columns["Locale"];
                this.columnText = base.Columns["Text"];
                this.columnComment = base.Columns["Comment"];
                this.columnStatus = base.Columns["Status"];
            }

            private void InitClass()
            {
                this.columnTlSem_UID = AddColumn(this, "TlSem_UID", typeof(string));
                this.columnLocale = AddColumn(this, "Locale", typeof(string));
                this.columnText = AddColumn(this, "Text", typeof(string));
                this.columnComment = AddColumn(this, "Comment", typeof(string));
                // Status is stored as Int16, so a TlTextStatus value fits as its number, e.g.
                // Translated is stored as 1.
                this.columnStatus = AddColumn(this, "Status", typeof(short));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TlTextsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(TlTextsRow);
            }
        }

        public class TlTextsRow : DataRow
        {
            private TlTextsDataTable tableTlTexts;

            internal TlTextsRow(DataRowBuilder rb) : base(rb)
            {
                this.tableTlTexts = (TlTextsDataTable) this.Table;
            }

            public string TlSem_UID
            {
                get { return (string) GetValue(this, this.tableTlTexts.TlSem_UIDColumn); }
                set { this[this.tableTlTexts.TlSem_UIDColumn] = value; }
            }

            public string Locale
            {
                get { return (string) GetValue(this, this.tableTlTexts.LocaleColumn); }
                set { this[this.tableTlTexts.LocaleColumn] = value; }
            }

            public string Text
            {
                get { return (string) GetValue(this, this.tableTlTexts.TextColumn); }
                set { this[this.tableTlTexts.TextColumn] = value; }
            }

            public string Comment
            {
                get { return (string) GetValue(this, this.tableTlTexts.CommentColumn); }
                set { this[this.tableTlTexts.CommentColumn] = value; }
            }

            /// <summary>
            /// A TlTextStatus value.
            /// </summary>
            public short Status
            {
                // The cast unboxes the Int16 the column stores; cast on to TlTextStatus, 0 reads
                // as FuzzyTranslated and 1 as Translated.
                get { return (short) GetValue(this, this.tableTlTexts.StatusColumn); }
                set { this[this.tableTlTexts.StatusColumn] = value; }
            }

            /// <summary>
            /// The sem of this text (relation TlSemsTlTexts); setting it sets TlSem_UID.
            /// </summary>
            public TlSemsRow TlSemsRow
            {
                // Null when TlSem_UID is DBNull or names no sem in TlSems.
                get { return (TlSemsRow) this.GetParentRow(this.Table.ParentRelations["TlSemsTlTexts"]); }
                // Passing a sem copies its UID into TlSem_UID; passing null sets TlSem_UID to
                // DBNull.
                set { this.SetParentRow(value, this.Table.ParentRelations["TlSemsTlTexts"]); }
            }

            /// <summary>
            /// Text and Comment have null tests on this row; the getters of TlSem_UID, Locale and
            /// Status throw when their column holds DBNull.
            /// </summary>
            public bool IsTextNull()
            {
                return this.IsNull(this.tableTlTexts.TextColumn);
            }

            public bool IsCommentNull()
            {
                return this.IsNull(this.tableTlTexts.CommentColumn);
            }
        }
        #endregion TlTexts

        #region ClassifiedTexts
        /// <summary>
        /// Links a native text of a project to a sem; each row has two parents, a sem through
        /// TlSem_UID and a project through TlProject_ProjectID.
        /// </summary>
        public class ClassifiedTextsDataTable : DataTable
        {
            private DataColumn columnTlSem_UID;
            private DataColumn columnNative;
            private DataColumn columnReplacements;
            private DataColumn columnTlProject_ProjectID;

            public ClassifiedTextsDataTable()
            {
                this.TableName = "ClassifiedTexts";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal DataColumn TlSem_UIDColumn { get { return this.columnTlSem_UID; } }
            internal DataColumn NativeColumn { get { return this.columnNative; } }
            internal DataColumn ReplacementsColumn { get { return this.columnReplacements; } }
            internal DataColumn TlProject_ProjectIDColumn { get { return this.columnTlProject_ProjectID; } }

            public ClassifiedTextsRow NewClassifiedTextsRow()
            {
                return (ClassifiedTextsRow) this.NewRow();
            }

            public void AddClassifiedTextsRow(ClassifiedTextsRow row)
            {
                this.Rows.Add(row);
            }

            public override DataTable Clone()
            {
                // Same rebinding of the column fields as in TlProjectDataTable.Clone.
                ClassifiedTextsDataTable cln = (ClassifiedTextsDataTable) base.Clone();
                cln.InitVars();
                return cln;
            }

            protected override DataTable CreateInstance()
            {
                return new ClassifiedTextsDataTable();
            }

            internal void InitVars()
            {
                this.columnTlSem_UID = base.Columns["TlSem_UID"];
                this.columnNative = base.Columns["Native"];
                this.columnReplacements = base.Columns["Replacements"];
                this.columnTlProject_ProjectID = base.Columns["TlProject_ProjectID"];
            }

            private void InitClass()
            {
                this.columnTlSem_UID = AddColumn(this, "TlSem_UID", typeof(string));
                this.columnNative = AddColumn(this, "Native", typeof(string));
                this.columnReplacements = AddColumn(this, "Replacements", typeof(string));
                this.columnTlProject_ProjectID = AddColumn(this, "TlProject_ProjectID", typeof(string));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ClassifiedTextsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(ClassifiedTextsRow);
            }
        }

        /// <summary>
        /// Typed view of one classified text; Native and Replacements have null tests, the other
        /// getters throw on DBNull.
        /// </summary>
        public class ClassifiedTextsRow : DataRow
        {
            private ClassifiedTextsDataTable tableClassifiedTexts;

            internal ClassifiedTextsRow(DataRowBuilder rb) : base(rb)
            {
                this.tableClassifiedTexts = (ClassifiedTextsDataTable) this.Table;
            }

            public string TlSem_UID
            {
                get { return (string) GetValue(this, this.tableClassifiedTexts.TlSem_UIDColumn); }
                set { this[this.tableClassifiedTexts.TlSem_UIDColumn] = value; }
            }

            /// <summary>
            /// The native text in the project; null means the Native of the sem.
            /// </summary>
            public string Native
            {
                get { return (string) GetValue(this, this.tableClassifiedTexts.NativeColumn); }
                set { this[this.tableClassifiedTexts.NativeColumn] = value; }
            }

            public string Replacements
            {
                get { return (string) GetValue(this, this.tableClassifiedTexts.ReplacementsColumn); }
                set { this[this.tableClassifiedTexts.ReplacementsColumn] = value; }
            }

            /// <summary>
            /// The sem of this text (relation TlSemsClassifiedTexts).
            /// </summary>
            public TlSemsRow TlSemsRow
            {
                // Null when TlSem_UID is DBNull or names no sem; setting copies the sem's UID into
                // TlSem_UID.
                get { return (TlSemsRow) this.GetParentRow(this.Table.ParentRelations["TlSemsClassifiedTexts"]); }
                set { this.SetParentRow(value, this.Table.ParentRelations["TlSemsClassifiedTexts"]); }
            }

            /// <summary>
            /// The project of this text (relation TlProjectClassifiedTexts).
            /// </summary>
            public TlProjectRow TlProjectRow
            {
                // Null when TlProject_ProjectID is DBNull or matches no project.
                get { return (TlProjectRow) this.GetParentRow(this.Table.ParentRelations["TlProjectClassifiedTexts"]); }
                // Setting copies the project's ProjectID into TlProject_ProjectID; null clears it
                // to DBNull.
                set { this.SetParentRow(value, this.Table.ParentRelations["TlProjectClassifiedTexts"]); }
            }

            /// <summary>
            /// Call this before reading Native, since its getter throws instead of returning null.
            /// </summary>
            public bool IsNativeNull()
            {
                return this.IsNull(this.tableClassifiedTexts.NativeColumn);
            }

            public bool IsReplacementsNull()
            {
                return this.IsNull(this.tableClassifiedTexts.ReplacementsColumn);
            }
        }
        #endregion ClassifiedTexts

        #region UnclassifiedTexts
        /// <summary>
        /// Texts kept per project that are not yet tied to a sem; of the relations, only
        /// TlProjectUnclassifiedTexts links this table.
        /// </summary>
        public class UnclassifiedTextsDataTable : DataTable
        {
            private DataColumn columnText;
            private DataColumn columnLocale;
            private DataColumn columnComment;
            private DataColumn columnAttributes;
            private DataColumn columnTlProject_ProjectID;

            public UnclassifiedTextsDataTable()
            {
                this.TableName = "UnclassifiedTexts";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            internal DataColumn TextColumn { get { return this.columnText; } }
            internal DataColumn LocaleColumn { get { return this.columnLocale; } }
            internal DataColumn CommentColumn { get { return this.columnComment; } }
            internal DataColumn AttributesColumn { get { return this.columnAttributes; } }
            internal DataColumn TlProject_ProjectIDColumn { get { return this.columnTlProject_ProjectID; } }

            public UnclassifiedTextsRow NewUnclassifiedTextsRow()
            {
                return (UnclassifiedTextsRow) this.NewRow();
            }

            public void AddUnclassifiedTextsRow(UnclassifiedTextsRow row)
            {
                this.Rows.Add(row);
            }

            public override DataTable Clone()
            {
                // Same rebinding of the column fields as in TlProjectDataTable.Clone.
                UnclassifiedTextsDataTable cln = (UnclassifiedTextsDataTable) base.Clone();
                cln.InitVars();
                return cln;
            }

            protected override DataTable CreateInstance()
            {
                return new UnclassifiedTextsDataTable();
            }

            internal void InitVars()
            {
                this.columnText = base.Columns["Text"];
                this.columnLocale = base.Columns["Locale"];
                this.columnComment = base.Columns["Comment"];
                this.columnAttributes = base.Columns["Attributes"];
                this.columnTlProject_ProjectID = base.Columns["TlProject_ProjectID"];
            }

            private void InitClass()
            {
                this.columnText = AddColumn(this, "Text", typeof(string));
                this.columnLocale = AddColumn(this, "Locale", typeof(string));
                this.columnComment = AddColumn(this, "Comment", typeof(string));
                this.columnAttributes = AddColumn(this, "Attributes", typeof(string));
                this.columnTlProject_ProjectID = AddColumn(this, "TlProject_ProjectID", typeof(string));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new UnclassifiedTextsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(UnclassifiedTextsRow);
            }
        }

        /// <summary>
        /// This row class has no null tests, so each getter throws StrongTypingException when its
        /// column holds DBNull.
        /// </summary>
        public class UnclassifiedTextsRow : DataRow
        {
            private UnclassifiedTextsDataTable tableUnclassifiedTexts;

            internal UnclassifiedTextsRow(DataRowBuilder rb) : base(rb)
            {
                this.tableUnclassifiedTexts = (UnclassifiedTextsDataTable) this.Table;
            }

            public string Text
            {
                get { return (string) GetValue(this, this.tableUnclassifiedTexts.TextColumn); }
                set { this[this.tableUnclassifiedTexts.TextColumn] = value; }
            }

            public string Locale
            {
                get { return (string) GetValue(this, this.tableUnclassifiedTexts.LocaleColumn); }
                set { this[this.tableUnclassifiedTexts.LocaleColumn] = value; }
            }

            public string Comment
            {
                get { return (string) GetValue(this, this.tableUnclassifiedTexts.CommentColumn); }
                set { this[this.tableUnclassifiedTexts.CommentColumn] = value; }
            }

            public string Attributes
            {
                get { return (string) GetValue(this, this.tableUnclassifiedTexts.AttributesColumn); }
                set { this[this.tableUnclassifiedTexts.AttributesColumn] = value; }
            }

            /// <summary>
            /// The project of this text (relation TlProjectUnclassifiedTexts).
            /// </summary>
            public TlProjectRow TlProjectRow
            {
                // Null when TlProject_ProjectID is DBNull or matches no project.
                get { return (TlProjectRow) this.GetParentRow(this.Table.ParentRelations["TlProjectUnclassifiedTexts"]); }
                // Setting copies the project's ProjectID into TlProject_ProjectID; null clears it
                // to DBNull.
                set { this.SetParentRow(value, this.Table.ParentRelations["TlProjectUnclassifiedTexts"]); }
            }
        }
        #endregion UnclassifiedTexts
    }
}
