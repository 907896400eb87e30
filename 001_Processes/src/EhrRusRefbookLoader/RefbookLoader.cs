/*
 * Loads reference books from the ws.rosminzdrav.nsi SOAP service into EHR entities, with Execute
 * choosing the operation by process.Name: the list of refbooks, the latest version of one refbook,
 * or the records of one version. For a version load, Execute fetches the reply and calls
 * LoadRefbookParts instead when IsPartialResponse sees the marker reply. It then turns each record
 * into an item, merges it with stored items through a sorted list and the shared itemComparer, and
 * links tree parents. When the reply is partial and the code is in partialRefbooks, the parts
 * stream through MapDataReader into a temp table that a stored procedure processes in one
 * transaction, and an empty array comes back. CheckError turns service error replies into
 * exceptions, and every failure is logged and rethrown wrapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using EHR.Entities;
using VCLib.Entities;
using System.Configuration;

namespace EhrRusRefbookLoader
{
    /// <summary>
    /// Runs as a process handler. The host calls Execute with a process whose Name, Object and
    /// parameters select and drive one operation, and results go back through output or
    /// process.Add.
    /// </summary>
    internal class RefbookLoader : Processing.ProcessHandler
    {
        /// <summary>
        /// Service user ID, read once from the EhrRusUserID app setting when the class is
        /// initialized and passed as the user to every service call. A missing key gives null.
        /// </summary>
        static string userId = ConfigurationManager.AppSettings["EhrRusUserID"];
        /// <summary>
        /// Per-code settings for refbooks loaded through SQL: the temp table that the parts are
        /// bulk-copied into and the stored procedure that then processes that table.
        /// </summary>
        class RefbookConfig
        {
            public string Code;
            public string TempTableName;
            public string ProcedureName;
        }

        /// <summary>
        /// Keyed by refbook code with the default case-sensitive comparer, so a code must match
        /// exactly. A code listed here makes GetRefbook skip reading stored items and the stored
        /// refbook, and makes LoadRefbookParts write to the database instead of returning records.
        /// </summary>
        static Dictionary<string, RefbookConfig> partialRefbooks =
        new Dictionary<string, RefbookConfig>() {
            {
                "BR9AP1S2QB", new RefbookConfig() {
                    Code = "BR9AP1S2QB",
                    TempTableName = "#BR9AP1S2QB",
                    ProcedureName = "dbo.sp_Process_BR9AP1S2QB"
                }
            },
            {
                "EP3FVD4DUL", new RefbookConfig() {
                    Code = "EP3FVD4DUL" ,
                    TempTableName = "#EP3FVD4DUL" ,
                    ProcedureName = "dbo.sp_Process_EP3FVD4DUL"
                }
            }
        };

        /// <summary>
        /// True only for a reply of exactly one record whose first child key equals "03x0003",
        /// compared ignoring case. Execute treats that reply as a request to fetch the refbook by
        /// parts. A record whose first child has another key, or a reply with two records, is
        /// parsed as data.
        /// </summary>
        static bool IsPartialResponse(ws.rosminzdrav.nsi.Map[] nodes)
        {
            return nodes.Length == 1 && nodes[0].children.Length != 0 && StringComparer.OrdinalIgnoreCase.Compare(nodes[0].children[0].key, "03x0003") == 0;
        }

        /// <summary>
        /// Scans the children in order and returns the value of the first one whose key matches
        /// ignoring case, so a repeated key yields its first value. A missing key gives an empty
        /// string, not null.
        /// </summary>
        public static string GetChildValue(ws.rosminzdrav.nsi.Map map, string key)
        {
            foreach (ws.rosminzdrav.nsi.Map n in map.children)
            {
                if (StringComparer.OrdinalIgnoreCase.Compare(n.key, key) == 0)
                {
                    return n.value;
                }
            }
            return "";
        }

        /// <summary>
        /// Shared ordering for stored and new items. The Sort and every BinarySearch in Execute
        /// must use this same ordering, or the searches can miss.
        /// </summary>
        static Processes.Ordering.ProcessComparer itemComparer = new Processes.Ordering.ProcessComparer();

        /// <summary>
        /// Fetches the part count for code and version, then downloads parts 1 to partsCount. For
        /// codes in partialRefbooks the parts go to the database and an empty array is returned;
        /// otherwise the records of all parts come back concatenated in part order. Status steps
        /// run from statusOffset+1 to statusOffset+partsCount: with offset 5 and 4 parts the steps
        /// show 6 to 9, and the database update also shows 9.
        /// </summary>
        static ws.rosminzdrav.nsi.Map[] LoadRefbookParts(VCLib.Common.Process process, int statusOffset, ws.rosminzdrav.nsi.SOAPServPortTypeClient service, string user, string code, string version, string name, string oid)
        {
            List<ws.rosminzdrav.nsi.Map> result = new List<ws.rosminzdrav.nsi.Map>();
            // Stays -1 when neither reply shape below carries partsAmount, so both part loops run
            // zero times. A failed TryParse sets it to 0, with the same effect.
            int partsCount = -1;
            ws.rosminzdrav.nsi.Map[] partAmounts = service.getRefbookParts(user, code, version);
            // The count arrives in one of two shapes: a single record keyed partsAmount with the
            // count as its value, or a single record whose first child is partsAmount. A value of
            // "4" yields four parts either way.
            if (partAmounts.Length == 1)
            {
                if (partAmounts[0].key != null && StringComparer.OrdinalIgnoreCase.Compare(partAmounts[0].key, "partsAmount") == 0 && !String.IsNullOrEmpty(partAmounts[0].value))
                {
                    int.TryParse(partAmounts[0].value, out partsCount);
                }
                else if (partAmounts[0].children.Length != 0)
                {
                    ws.rosminzdrav.nsi.Map partAmount = partAmounts[0].children[0];
                    string amountName = partAmount.key;
                    string value = partAmount.value;
                    if (StringComparer.OrdinalIgnoreCase.Compare(amountName, "partsAmount") == 0 && !String.IsNullOrEmpty(value))
                    {
                        int.TryParse(value, out partsCount);
                    }
                }
            }

            //загрузка не через List<>, а через DataReader и sql-процедуру
            RefbookConfig config;
            // Everything from table creation to the stored procedure runs on one connection and
            // one transaction. This keeps the temp table visible to the procedure, and nothing
            // persists unless Commit is reached.
            if (partialRefbooks.TryGetValue(code, out config))
            {
                using (System.Data.IDbConnection cn = SqlAccess.ConnectionFactory.GetDefault().CreateConnection())
                {
                    cn.Open();
                    using (var transaction = cn.BeginTransaction())
                    {
                        for (int i = 1; i <= partsCount; i++)
                        {
                            process.SetProcesStatus(statusOffset + i, "Выполнение запроса к ЕИП..(шаг " + i + " из " + partsCount.ToString() + ")");
                            ws.rosminzdrav.nsi.Map[] partNodes = null;
                            int errorCount = 0;
                            // Each part gets three retries, four calls in all. The fourth failure
                            // is rethrown and rolls the whole transaction back by disposal. A call
                            // that returns null without throwing counts as a failure.
                            do
                            {
                                try
                                {
                                    partNodes = service.getRefbookPartial(user, code, version, i.ToString());
                                    if (partNodes == null) throw new Exception($"Часть {i} справочника {code} не получена");
                                }
                                catch
                                {
                                    if (++errorCount > 3) throw;
                                }
                            } while (partNodes == null && errorCount <= 3);

                            // Wraps only this part's records. The table columns come from the
                            // first record of part 1, so later parts must send the same fields in
                            // the same order to land in the right columns.
                            MapDataReader reader = new MapDataReader(partNodes);
                            // The temp table is created once, on the first part. It outlives each
                            // iteration on this connection, and creating it again would fail
                            // because the name is taken. Every reader column becomes varchar(max),
                            // plus an EhrRusID column that nothing here fills.
                            if (i == 1)
                            {
                                using (var cmd = SqlAccess.ConnectionFactory.GetDefault().CreateCommand())
                                {
                                    cmd.Connection = cn;
                                    cmd.Transaction = transaction;
                                    cmd.CommandText = "CREATE TABLE " + config.TempTableName + "(" + reader.BuildColumnList() + ", EhrRusID uniqueidentifier)";
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            // Bulk copy runs only when the configured database type is exactly
                            // "MSSQL2000". The casts require the factory to have produced
                            // SqlClient connection and transaction objects.
                            if (SqlAccess.ConnectionFactory.GetDatabaseType() == "MSSQL2000")
                            {
                                using (System.Data.SqlClient.SqlBulkCopy bulkCopy = new System.Data.SqlClient.SqlBulkCopy((System.Data.SqlClient.SqlConnection)cn, System.Data.SqlClient.SqlBulkCopyOptions.Default, (System.Data.SqlClient.SqlTransaction)transaction))
                                {
                                    // Maps source ordinal n to destination ordinal n. This matches
                                    // because the table lists the reader's columns first and in
                                    // the same order; EhrRusID, the last column, gets no mapping.
                                    for (int fieldIndex = 0; fieldIndex < reader.FieldCount; fieldIndex++)
                                    {
                                        bulkCopy.ColumnMappings.Add(fieldIndex, fieldIndex);
                                    }
                                    bulkCopy.DestinationTableName = config.TempTableName;
                                    // Bulk copy timeouts are in seconds, and int.MaxValue leaves
                                    // the copy practically unbounded for large parts.
                                    bulkCopy.BulkCopyTimeout = int.MaxValue;
                                    bulkCopy.WriteToServer(reader);
                                }
                            }
                        }

                        process.SetProcesStatus(statusOffset + partsCount, "Обновление данных в БД..");
                        // The procedure runs in the same transaction after all parts are copied
                        // and receives code, name, version and OID. The command timeout of 6000 is
                        // in seconds, that is 100 minutes.
                        using (var cmd = SqlAccess.ConnectionFactory.GetDefault().CreateCommand())
                        {
                            cmd.Connection = cn;
                            cmd.Transaction = transaction;
                            cmd.CommandText = config.ProcedureName;
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;
                            cmd.CommandTimeout = 6000;
                            cmd.Parameters.Add(SqlAccess.ConnectionFactory.GetDefault().CreateParameter("@Code", code));
                            cmd.Parameters.Add(SqlAccess.ConnectionFactory.GetDefault().CreateParameter("@Name", name));
                            cmd.Parameters.Add(SqlAccess.ConnectionFactory.GetDefault().CreateParameter("@CurrVersion", version));
                            cmd.Parameters.Add(SqlAccess.ConnectionFactory.GetDefault().CreateParameter("@OID", oid));
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
            else
            {
                for (int i = 1; i <= partsCount; i++)
                {
                    process.SetProcesStatus(statusOffset + i, "Выполнение запроса к ЕИП..(шаг " + i + " из " + partsCount.ToString() + ")");
                    ws.rosminzdrav.nsi.Map[] partNodes = service.getRefbookPartial(user, code, version, i.ToString());
                    result.AddRange(partNodes);
                }
            }

            // Empty on the partial path, because only the else branch fills result. Execute then
            // skips parsing, since the array length is 0.
            return result.ToArray();
        }

        /// <summary>
        /// Dispatches on process.Name, and an unknown name does nothing. Any exception from a case
        /// is logged and rethrown, wrapped with the operation name.
        /// </summary>
        public override void Execute(VCLib.Common.Process process, VCLib.Common.ProcessOutput output)
        {
            // Adds TLS 1.2 to the process-wide protocol set when it is missing and keeps the
            // protocols already enabled. This has to happen before any service client connects.
            if ((System.Net.ServicePointManager.SecurityProtocol & System.Net.SecurityProtocolType.Tls12) != System.Net.SecurityProtocolType.Tls12)
            {
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            }

            try
            {
                switch (process.Name)
                {
                    case "GetRefbookList":
                        // The result maps refbook code to {name, OID}. A record with an empty or
                        // null S_CODE is keyed by its OID instead. Dictionary.Add throws on a
                        // repeated key, which fails the whole operation through the catch below.
                        using (ws.rosminzdrav.nsi.SOAPServPortTypeClient service = new ws.rosminzdrav.nsi.SOAPServPortTypeClient())
                        {
                            service.Open();
                            ws.rosminzdrav.nsi.Map[] nodes = service.getRefbookList(userId);
                            Dictionary<String, String[]> refbooks = new Dictionary<string, string[]>(nodes.Length);
                            CheckError(nodes);
                            if (nodes != null)
                            {
                                foreach (ws.rosminzdrav.nsi.Map node in nodes)
                                {
                                    string sCode = GetChildValue(node, "S_CODE");
                                    string oid = GetChildValue(node, "OID");
                                    string[] item = new string[] {
                                                    GetChildValue(node, "S_NAME"),
                                                    oid
                                                };
                                    refbooks.Add((sCode == null || sCode == "") ? oid : sCode, item);
                                }
                            }
                            output[process] = refbooks;
                            break;
                        }

                    case "GetVersionList":
                        {
                            // Returns the S_VERSION of the last record in the version list,
                            // whatever order the service uses. It returns an empty string when the
                            // reply is null or empty, or when its last record has no children.
                            string code = (string)process.Object;
                            using (ws.rosminzdrav.nsi.SOAPServPortTypeClient service = new ws.rosminzdrav.nsi.SOAPServPortTypeClient())
                            {
                                service.Open();
                                ws.rosminzdrav.nsi.Map[] source = service.getVersionList(userId, code);
                                string version = string.Empty;
                                if ((source != null) && (source.Length != 0))
                                {
                                    CheckError(source);
                                    ws.rosminzdrav.nsi.Map last = source[source.Length - 1];
                                    if (last.children.Length != 0)
                                    {
                                        version = GetChildValue(last, "S_VERSION");
                                    }
                                }
                                output[process] = version;
                                break;
                            }
                        }

                    case "GetRefbook":
                        // With no code in process.Object, this branch only reads the stored
                        // refbook entity by the Guid parameter g. It loads the refbook with its
                        // items field, clears its content and adds it to the results.
                        if (process.Object == null)
                        {
                            Guid g = (Guid)process.GetParameterValue("g");
                            RefbookEntity refbook = (RefbookEntity)EntityNamespace.EntityLookup.ReadEntity("EHR.EHR_RUS_REF_BOOKS", g);
                            refbook.ApplySelection(new ItemFilter());
                            refbook.Fields().Add(RefbookEntity.ItemsField);
                            refbook.Load(true, true);
                            refbook.Content().Clear();
                            process.Add(ObjectResultFactory.Create(refbook));
                        }
                        else
                        {
                            // Loads one version. The code comes from process.Object; version,
                            // name, OID and the target entity come from the parameters.
                            string code = (string)process.Object;
                            string version = (string)process.GetParameterValue("version");
                            string refbookName = (string)process.GetParameterValue("name");
                            string oid = (string)process.GetParameterValue("OID");
                            EntityTarget entity = (EntityTarget)process.GetParameterValue("entity");
                            using (ws.rosminzdrav.nsi.SOAPServPortTypeClient service = new ws.rosminzdrav.nsi.SOAPServPortTypeClient())
                            {
                                service.Open();
                                // Resets the target's selection to its items field and clears its
                                // modified flag before any items are added.
                                entity.ApplySelection(new ItemFilter());
                                entity.Fields().Add(EntityTarget.ItemsField);
                                entity.SetModified(false);

                                // Holds the stored items of the target type, sorted by
                                // itemComparer so each incoming record can be matched by
                                // BinarySearch. For partial codes the list stays empty, so every
                                // parsed record counts as new.
                                List<ProcessItem> existingItems = new List<ProcessItem>();
                                bool isPartial = partialRefbooks.ContainsKey(code);

                                if (!isPartial)
                                {
                                    EntityQuery existingQuery = new EntityQuery(entity.GetEntityTypeName());
                                    existingQuery.ApplySelection(new ItemFilter(FieldDescriptor.Identity));

                                    foreach (ProcessItem existing in existingQuery.GetItems())
                                    {
                                        existingItems.Add(existing);
                                    }
                                    existingItems.Sort(itemComparer);
                                }

                                // The refbook record whose entity type equals the target's type
                                // code, at most one row. When none is found, or the code is
                                // partial, a new refbook entity is created below.
                                RefbookEntity storedRefbook = null;
                                if (!isPartial)
                                {
                                    EntityQuery refbookQuery = new EntityQuery("EHR.EHR_RUS_REF_BOOKS");
                                    refbookQuery.MaxRows = 1;
                                    EntityFilter entityFilter = new EntityFilter();
                                    entityFilter.Add(new EqualExpression(RefbookEntity.EntityTypeField, new ConstantExpression(entity.TypeCode().AsString())));
                                    refbookQuery.Conditions = entityFilter;
                                    refbookQuery.ApplySelection(new ItemFilter());
                                    refbookQuery.Fields().Add(RefbookEntity.CodeField);
                                    refbookQuery.Fields().Add(RefbookEntity.NameField);
                                    refbookQuery.Fields().Add(RefbookEntity.OidField);
                                    refbookQuery.Fields().Add(RefbookEntity.VersionField);
                                    refbookQuery.Fields().Add(RefbookEntity.LoadedAtField);
                                    refbookQuery.Fields().Add(RefbookEntity.EntityTypeField);
                                    foreach (EntityNamespace.EntityLookup found in refbookQuery.GetItems())
                                    {
                                        storedRefbook = (RefbookEntity)found;
                                        break;
                                    }
                                }

                                // Status values 5, then 5 plus each part, then 55 and 75 mark
                                // progress through download, parsing and saving.
                                process.SetProcesStatus(5, "Выполнение запроса к ЕИП..");
                                ws.rosminzdrav.nsi.Map[] nodes = service.getRefbook(userId, code, version);
                                // When the first reply is the parts marker, the parts replace it.
                                // For partial codes this yields an empty array, and parsing is
                                // skipped.
                                if (IsPartialResponse(nodes))
                                {
                                    nodes = LoadRefbookParts(process, 5, service, userId, code, version, refbookName, oid);
                                }
                                process.SetProcesStatus(55, "Разбор ответа..");
                                // CheckError runs only on a non-empty reply and before any entity
                                // is touched, so a service error reply stores nothing.
                                if ((nodes != null) && (nodes.Length != 0))
                                {
                                    CheckError(nodes);
                                    // A stored refbook is updated in place when found. Its code,
                                    // name, OID, version and load time are overwritten, and it is
                                    // linked to the target entity.
                                    RefbookEntity refbook = storedRefbook ?? (RefbookEntity)EntityNamespace.EntityLookup.CreateEntity("EHR.EHR_RUS_REF_BOOKS", true);
                                    refbook.CodeValue().SetValue(code);
                                    refbook.NameValue().SetValue(refbookName);
                                    refbook.OidValue().SetValue(oid);
                                    refbook.VersionValue().SetValue(version);
                                    refbook.LoadedAtValue().SetValue(DateTime.Now);
                                    refbook.SetEntity(entity);
                                    process.Add(ObjectResultFactory.Create(refbook));

                                    // Each record becomes a new item owned by the refbook. Each
                                    // child key is mapped through the attribute aliases. Unknown
                                    // attributes are skipped, as are identifier, row count, entity
                                    // reference, entity name, class name, row version and
                                    // calculated attributes.
                                    ObjectDefinition itemDefinition = EntityNamespace.EntityLookup.GetEntityNode(entity.TypeCode().AsString());
                                    foreach (ws.rosminzdrav.nsi.Map element in nodes)
                                    {
                                        ProcessItem item = (ProcessItem)refbook.Context.CreateEntity(entity.TypeCode().AsString(), true);
                                        item.SetOwner(refbook);
                                        foreach (ws.rosminzdrav.nsi.Map field in element.children)
                                        {
                                            string key = field.key;
                                            string value = field.value;
                                            string attributeName = key;
                                            // An empty alias leaves the service key as the
                                            // attribute name, so a key that already equals an
                                            // attribute name needs no alias.
                                            string alias = itemDefinition.AttributeAliases()[key];
                                            if (!String.IsNullOrEmpty(alias))
                                            {
                                                attributeName = alias;
                                            }
                                            AttributeInfo typeAttribute = default(AttributeInfo);
                                            if (itemDefinition.Attributes().TryGet(attributeName, ref typeAttribute) && !typeAttribute.IsIdentifier() && !typeAttribute.IsRowCount() && !typeAttribute.IsEntityRef() && !typeAttribute.IsEntityName() && !typeAttribute.IsClassName() && !typeAttribute.IsRowVersion() && !typeAttribute.IsCalculated())
                                            {
                                                if (typeAttribute.HasDataType())
                                                {
                                                    TypedAttribute typedAttribute = (TypedAttribute)typeAttribute;
                                                    if (typedAttribute.DataType() == GEst.Common.DataType.DataTypeString)
                                                    {
                                                        // A string longer than a positive MaxLength calls
                                                        // Abort with the attribute, its limit and the value.
                                                        // A MaxLength of 0 or less means no check; for
                                                        // MaxLength 10, a 12-character value triggers the
                                                        // Abort.
                                                        if (((!String.IsNullOrEmpty(value) && (typedAttribute.MaxLength() > 0)) && (typedAttribute.MaxLength() < value.Length)))
                                                        {
                                                            process.Abort($"В сущности {itemDefinition.Code()} атрибут {attributeName} имеет длину поля {typedAttribute.MaxLength()}. Данные в справочнике превышают эту длину({value.Length}): {value}");
                                                        }
                                                    }
                                                    else if (typedAttribute.DataType() == GEst.Common.DataType.DataTypePassword)
                                                    {
                                                        // For password, text blob and XML blob attributes,
                                                        // an empty string is stored as null.
                                                        if (String.IsNullOrEmpty(value))
                                                        {
                                                            value = null;
                                                        }
                                                    }
                                                    else if (typedAttribute.DataType() == GEst.Common.DataType.DataTypeBlobText)
                                                    {
                                                        if (String.IsNullOrEmpty(value))
                                                        {
                                                            value = null;
                                                        }
                                                    }
                                                    else if (typedAttribute.DataType() == GEst.Common.DataType.DataTypeBlobXML)
                                                    {
                                                        if (String.IsNullOrEmpty(value))
                                                        {
                                                            value = null;
                                                        }
                                                    }
                                                    else if (typedAttribute.DataType() == GEst.Common.DataType.DataTypeBool)
                                                    {
                                                        // Booleans accept exactly "0", "false", "1" and
                                                        // "true", case-sensitive, so "True" or an empty
                                                        // value goes to Abort. Bool values are set here,
                                                        // which is why the generic SetValue below leaves
                                                        // them out.
                                                        if ((value == "0") || (value == "false"))
                                                        {
                                                            item.SetValue(new EntityKey(typeAttribute.Name()), false);
                                                        }
                                                        else if ((value == "1") || (value == "true"))
                                                        {
                                                            item.SetValue(new EntityKey(typeAttribute.Name()), true);
                                                        }
                                                        else
                                                        {
                                                            process.Abort($"В сущности {itemDefinition.Code()} атрибут {attributeName} имеет тип поля Boolean. При загрузке справочника в это поле была предпринята попытка записать значение {value}");
                                                        }
                                                    }
                                                }

                                                // Every non-bool attribute is stored as the string
                                                // value, after any nulling above.
                                                if (typeAttribute.DataType() != GEst.Common.DataType.DataTypeBool)
                                                {
                                                    item.SetValue(new EntityKey(typeAttribute.Name()), value);
                                                }
                                            }
                                        }

                                        // Looks the item up among the stored items. A hit copies
                                        // the new values onto the stored item and reports that one
                                        // instead. A miss returns the bitwise complement of the
                                        // insertion point, so -3 becomes index 2 and the list
                                        // stays sorted for later searches.
                                        int foundIndex = existingItems.BinarySearch(item, itemComparer);
                                        if (foundIndex >= 0)
                                        {
                                            ProcessItem existingItem = existingItems[foundIndex];
                                            foreach (AttributeInfo attribute in itemDefinition.Attributes().All())
                                            {
                                                // EhrRusID and system attributes are left as they
                                                // are on the stored item. Every other attribute is
                                                // overwritten, including with the null that item holds
                                                // for fields missing from this record.
                                                if (attribute.Name() != "EhrRusID" && !attribute.IsIdentifier() && !attribute.IsRowCount() && !attribute.IsEntityRef() && !attribute.IsEntityName() && !attribute.IsClassName() && !attribute.IsRowVersion() && !attribute.IsCalculated())
                                                {
                                                    EntityKey attribName = new EntityKey(attribute.Name());
                                                    existingItem.SetValue(attribName, item.GetValue(attribName));
                                                }
                                            }
                                            // From here on the stored item stands for this record,
                                            // so it is the one added to the results.
                                            item = existingItem;
                                        }
                                        else
                                        {
                                            // Inserting new items means a later record with the
                                            // same key merges into this one rather than creating a
                                            // duplicate.
                                            existingItems.Insert(~foundIndex, item);
                                        }

                                        process.Add(ObjectResultFactory.Create(item));
                                    }

                                    // Walks up the definition hierarchy. Tree linking runs only
                                    // when EHR.EHR_RUS_TREE is the item type or one of its
                                    // ancestors.
                                    ObjectDefinition definition = itemDefinition;
                                    while (definition != null)
                                    {
                                        if (definition.Code() == "EHR.EHR_RUS_TREE")
                                            break;
                                        definition = definition.ParentNode();
                                    }
                                    if (definition != null)
                                    {
                                        // This item is only a search key. Its ItemCode is set to
                                        // each parent code so BinarySearch can look up the parent.
                                        // It is still created under refbook like the real items.
                                        ProcessItem parentKey = (ProcessItem)refbook.Context.CreateEntity(entity.TypeCode().AsString(), true);
                                        // Every item in existingItems, stored or new, gets a
                                        // parent: the item whose key matches its ParentCode. The
                                        // parent is null when ParentCode is empty or no such item
                                        // exists, which replaces any previous parent.
                                        foreach (ProcessItem existing in existingItems)
                                        {
                                            TreeNode node = (TreeNode)existing;
                                            TreeNode parent = null;
                                            if (!node.ParentCode().IsEmpty())
                                            {
                                                parentKey.ItemCode().SetValue(node.ParentCode().AsString());
                                                int parentIndex = existingItems.BinarySearch(parentKey, itemComparer);
                                                if (parentIndex >= 0)
                                                {
                                                    parent = (TreeNode)existingItems[parentIndex];
                                                }
                                            }
                                            node.SetParentNode(parent);
                                        }
                                    }
                                }
                            }
                            process.SetProcesStatus(75, "Сохранение..");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log. The wrapper keeps the original as
                // InnerException and names the failing operation.
                ErrorLogger.Log(ex.ToString(), "EIP_service_loader");
                throw new Exception($"Ошибка в операции {process.Name} при загрузке справочника.", ex);
            }
        }

        /// <summary>
        /// Throws when a reply is a single record whose first child key starts with "03x", with
        /// that key and its value in the message. A longer reply, or a first key without that
        /// prefix, passes. The parts marker also starts with "03x", so Execute checks
        /// IsPartialResponse before calling this.
        /// </summary>
        static void CheckError(ws.rosminzdrav.nsi.Map[] nodes)
        {
            if (nodes.Length == 1 && nodes[0].children.Length != 0)
            {
                String key = nodes[0].children[0].key;
                if (!String.IsNullOrEmpty(key) && key.StartsWith("03x"))
                {
                    throw (new Exception($"Ошибка {key}: {nodes[0].children[0].value}"));
                }
            }
        }

        /// <summary>
        /// Read-only, forward-only view over one part's records for SqlBulkCopy. Field names and
        /// count come from the first record, values come from the current record by child index,
        /// and every field reports string as its type. Members outside that set throw
        /// NotSupportedException.
        /// </summary>
        class MapDataReader : System.Data.IDataReader
        {
            private ws.rosminzdrav.nsi.Map[] nodes;
            /// <summary>
            /// Starts before the first record. Read moves first and then tests, so three records
            /// give true, true, true, then false.
            /// </summary>
            private int position = -1;

            public MapDataReader(ws.rosminzdrav.nsi.Map[] partNodes)
            {
                this.nodes = partNodes;
            }

            public object this[int i]
            {
                get { throw new NotSupportedException(); }
            }

            public object this[string name]
            {
                get { throw new NotSupportedException(); }
            }

            public int Depth
            {
                get { throw new NotSupportedException(); }
            }

            public bool IsClosed
            {
                get { throw new NotSupportedException(); }
            }

            public int RecordsAffected
            {
                get { throw new NotSupportedException(); }
            }

            public int FieldCount
            {
                // Taken from the first record, so the reader needs at least one record.
                get { return this.nodes[0].children.Length; }
            }

            public void Close()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
                throw new NotSupportedException();
            }

            public bool GetBoolean(int i)
            {
                throw new NotSupportedException();
            }

            public byte GetByte(int i)
            {
                throw new NotSupportedException();
            }

            public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length)
            {
                throw new NotSupportedException();
            }

            public char GetChar(int i)
            {
                throw new NotSupportedException();
            }

            public long GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length)
            {
                throw new NotSupportedException();
            }

            public System.Data.IDataReader GetData(int i)
            {
                throw new NotSupportedException();
            }

            public string GetDataTypeName(int i)
            {
                throw new NotSupportedException();
            }

            public DateTime GetDateTime(int i)
            {
                throw new NotSupportedException();
            }

            public decimal GetDecimal(int i)
            {
                throw new NotSupportedException();
            }

            public double GetDouble(int i)
            {
                throw new NotSupportedException();
            }

            public Type GetFieldType(int i)
            {
                return typeof(string);
            }

            public float GetFloat(int i)
            {
                throw new NotSupportedException();
            }

            public Guid GetGuid(int i)
            {
                throw new NotSupportedException();
            }

            public short GetInt16(int i)
            {
                throw new NotSupportedException();
            }

            public int GetInt32(int i)
            {
                throw new NotSupportedException();
            }

            public long GetInt64(int i)
            {
                throw new NotSupportedException();
            }

            public string GetName(int i)
            {
                return this.nodes[0].children[i].key;
            }

            public int GetOrdinal(string name)
            {
                throw new NotSupportedException();
            }

            public System.Data.DataTable GetSchemaTable()
            {
                throw new NotSupportedException();
            }

            public string GetString(int i)
            {
                // Valid only after Read has returned true, since position is -1 before the first
                // Read.
                return this.nodes[this.position].children[i].value;
            }

            public object GetValue(int i)
            {
                return this.nodes[this.position].children[i].value;
            }

            public int GetValues(object[] values)
            {
                throw new NotSupportedException();
            }

            public bool IsDBNull(int i)
            {
                throw new NotSupportedException();
            }

            public bool NextResult()
            {
                throw new NotSupportedException();
            }

            public bool Read()
            {
                this.position++;
                return this.position < this.nodes.Length;
            }

            /// <summary>
            /// Builds the column definitions for CREATE TABLE: each key in brackets with any ]
            /// doubled, typed varchar(max). Keys a and b]c give [a] varchar(max),[b]]c]
            /// varchar(max).
            /// </summary>
            public string BuildColumnList()
            {
                return string.Join(",", this.nodes[0].children.Select(i => "[" + (i.key ?? "").Replace("]", "]]") + "] varchar(max)"));
            }
        }
    }
}
