// Stand-in for SQL Server's EF6 provider, which can't be had here: the database is a SQLite file read
// through Mono's own Mono.Data.Sqlite, registered in Web.config under the invariant name Mono.Data.Sqlite.
// Only queries are supported; SqliteSqlGenerator turns their trees into SQLite SQL.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;
using Mono.Data.Sqlite;

namespace wcfProductPrice
{
    public class SqliteProviderServices : DbProviderServices
    {
        #region Fields

        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        #endregion

        #region Methods

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var oQueryTree = commandTree as DbQueryCommandTree;
            if (oQueryTree == null)
            {
                // Only queries get SQL here; inserts, updates, deletes and function calls throw,
                // whereas SQL Server's EF6 provider builds commands for them.
                throw new NotSupportedException(commandTree.CommandTreeKind.ToString());
            }
            var oCommand = new SqliteCommand(new SqliteSqlGenerator().Query(oQueryTree.Query));
            foreach (var oParameter in oQueryTree.Parameters)
            {
                // The SQL says @name, the parameter is named without the @.
                oCommand.Parameters.Add(new SqliteParameter(oParameter.Key));
            }
            return CreateCommandDefinition(oCommand);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The token is fixed whatever the connection, while SQL Server's provider derives its
            // token from the server's version.
            return "3";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new SqliteProviderManifest();
        }

        #endregion
    }

    // The store types that ProductPriceModel.ssdl uses, and the EDM types they stand for.
    internal class SqliteProviderManifest : DbXmlEnabledProviderManifest
    {
        #region Fields

        private const string sManifest =
            @"<ProviderManifest Namespace=""SQLite"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"">
  <Types>
    <Type Name=""int"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""float"" PrimitiveTypeKind=""Double"" />
    <Type Name=""bit"" PrimitiveTypeKind=""Boolean"" />
    <Type Name=""decimal"" PrimitiveTypeKind=""Decimal"">
      <FacetDescriptions>
        <Precision Minimum=""1"" Maximum=""38"" DefaultValue=""18"" Constant=""false"" />
        <Scale Minimum=""0"" Maximum=""38"" DefaultValue=""0"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""nvarchar"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""4000"" DefaultValue=""4000"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
  </Types>
  <Functions />
</ProviderManifest>";

        #endregion

        #region Methods

        public SqliteProviderManifest()
            : base(XmlReader.Create(new StringReader(sManifest)))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var oType = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (oType.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(oType, (byte)storeType.Facets["Precision"].Value, (byte)storeType.Facets["Scale"].Value);
                case PrimitiveTypeKind.String:
                    return TypeUsage.CreateStringTypeUsage(oType, true, false, (int)storeType.Facets["MaxLength"].Value);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(oType);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            // Mapping an EDM type to a store type always throws here, unlike SQL Server's
            // manifest, which returns a matching store type.
            throw new NotSupportedException(edmType.ToString());
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new NotSupportedException(informationType);
        }

        #endregion
    }
}
