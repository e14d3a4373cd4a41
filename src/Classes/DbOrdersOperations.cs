/*
 * Creates an orders database on a SQL Server instance, with the tables it needs, when they are
 * missing. CheckCreateBdOrdersAsync first runs a batch against master that creates the database
 * and selects 1 only when it did. Only in that case does a second batch, on a separate master
 * connection, set the database options. It then connects to the orders database itself and walks
 * tableNames in order, creating each missing table with its indexes and, for two tables, seed
 * rows. The result is true when every step finishes, and false when the settings flag is off or
 * any step throws; a throw is logged with a fresh session id.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.VisualBasic.CompilerServices;
using Serilog;

namespace BelteLor.Classes;

public class DbOrdersOperations : IDbOrdersOperations
{
    private readonly IConfiguration _configuration;
    private readonly VarGlobalsService _varGlobals;

    /// <summary>
    /// Order matters: h_dietweeksprogram and h_dietweeksactivation declare foreign keys to
    /// h_dietweeks, h_diets and h_meals, so those three come earlier in the loop. Adding a table
    /// needs an entry here and a matching case in the switch. A name with no case creates nothing
    /// but is still logged as created.
    /// </summary>
    public static readonly string[] tableNames = new string[] { "localorders", "orderlog", "ordertype", "delaytrafficlight", "h_meals", "h_diets", "h_dietweeks", "h_dietweeksprogram", "h_dietweeksactivation" };

    public DbOrdersOperations(IConfiguration configuration, VarGlobalsService varGlobals)
    {
        _configuration = configuration;
        _varGlobals = varGlobals;
    }

    /// <summary>
    /// Can be run repeatedly. An existing database keeps its settings, and an existing table is
    /// left as it is; its columns are never compared or altered.
    /// </summary>
    public async Task<bool> CheckCreateBdOrdersAsync()
    {
        try
        {
            // Without a loaded global settings file nothing is touched and the result is false.
            if (_varGlobals.GlobalSettingsFile == false)
                return false;
            // The database name comes from the OrdersDbName key and defaults to BDOrders_Pdv when
            // the key is absent.
            var dbName = _configuration["OrdersDbName"] ?? "BDOrders_Pdv";
            // Two escaped forms are used. Closing brackets are doubled for use inside [ ]
            // identifiers, and single quotes are doubled for use inside N'...' literals. For a
            // name a]b'c the identifier becomes a]]b'c and the literal a]b''c.
            var dbIdentifier = dbName.Replace("]", "]]");
            var dbLiteral = dbName.Replace("'", "''");
            // The batch places the data and log files in a fixed folder named after the database,
            // and selects 1 only inside the IF branch. When the database already exists the batch
            // returns no row, and ExecuteScalarAsync yields null.
            string strCreateDB = "IF NOT EXISTS (SELECT * FROM sys.databases WHERE name = '" + dbLiteral + "') BEGIN CREATE DATABASE [" + dbIdentifier + "]  ON  PRIMARY ";
            strCreateDB += $"( NAME = N'{dbLiteral}_Data', FILENAME = N'C:\\BrareLin\\Svc\\{dbLiteral}_Data.mdf' , SIZE = 8192KB , MAXSIZE = UNLIMITED, FILEGROWTH = 65536KB ) ";
            strCreateDB += " LOG ON ";
            strCreateDB += $"( NAME = N'{dbLiteral}_Log', FILENAME = N'C:\\BrareLin\\Svc\\{dbLiteral}_Log.ldf' , SIZE = 1024KB , MAXSIZE = 2048GB , FILEGROWTH = 65536KB ); ";
            strCreateDB += " SELECT 1;END;";
            // Full-text is enabled only when the instance reports it installed; then each option
            // is set with its own ALTER DATABASE. This batch runs only right after creation, so
            // these options are never reapplied to an existing database.
            string strSetDbOptions = "IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled')) begin EXEC [" + dbIdentifier + "].[dbo].[sp_fulltext_database] @action = 'enable' end; ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET ANSI_NULL_DEFAULT OFF; ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET ANSI_NULLS OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET ANSI_PADDING OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET ANSI_WARNINGS OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET ARITHABORT OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET AUTO_CLOSE OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET AUTO_SHRINK OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET AUTO_UPDATE_STATISTICS ON; ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET CURSOR_CLOSE_ON_COMMIT OFF; ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET CURSOR_DEFAULT  GLOBAL;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET CONCAT_NULL_YIELDS_NULL OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET NUMERIC_ROUNDABORT OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET QUOTED_IDENTIFIER OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET RECURSIVE_TRIGGERS OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET DISABLE_BROKER;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET AUTO_UPDATE_STATISTICS_ASYNC OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET DATE_CORRELATION_OPTIMIZATION OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET TRUSTWORTHY OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET ALLOW_SNAPSHOT_ISOLATION OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET PARAMETERIZATION SIMPLE;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET READ_COMMITTED_SNAPSHOT OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET HONOR_BROKER_PRIORITY OFF;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET RECOVERY SIMPLE;  ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET MULTI_USER; ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET PAGE_VERIFY CHECKSUM; ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET DB_CHAINING OFF; ";
            strSetDbOptions += "ALTER DATABASE [" + dbIdentifier + "] SET READ_WRITE;  ";
            // Any trailing semicolons are trimmed to exactly one before Database=master is
            // appended, so the first batches target master. A missing connection string makes
            // TrimEnd throw, which the catch turns into false.
            var connectionString = _configuration["ConnectionStrings:MSSqlOrdersConnection"].TrimEnd(';') + ";";
            connectionString += $"Database=master";
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(strCreateDB, connection))
            {
                await connection.OpenAsync();
                // Conversions.ToInteger turns the null returned for an existing database into 0,
                // so only a fresh creation enters this branch.
                if (Conversions.ToInteger(await command.ExecuteScalarAsync()) == 1)
                {
                    Log.Information("Database {pdvOrdersDbName} don't exists, creating database C:\\BrareLin\\Svc\\{pdvOrdersDbName}", dbName, dbName);
                    // The options run on a second connection to master while the first one is
                    // still open.
                    using (var optionsConnection = new SqlConnection(connectionString))
                    {
                        await optionsConnection.OpenAsync();
                        using var optionsCommand = new SqlCommand(strSetDbOptions, optionsConnection);
                        await optionsCommand.ExecuteNonQueryAsync();
                        optionsConnection.Close();
                    }
                }
                else
                {
                    Log.Information("Database {pdvSalesDbName} already exists.", dbName);
                }
                await connection.CloseAsync();
            }
            // Table creation connects to the database created above, named by the OrdersDbName key.
            connectionString = _configuration["ConnectionStrings:MSSqlOrdersConnection"].TrimEnd(';') + ";";
            connectionString += "Database=" + dbName + ";";
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand())
            {
                await connection.OpenAsync();
                command.Connection = connection;
                foreach (var tableName in tableNames)
                {
                    // The columns schema is read again on every pass, so each table check sees the
                    // current state of the database.
                    var dsSchema = connection.GetSchema("Columns");
                    // DataTable.Select with a TABLE_NAME filter. Zero matching column rows means
                    // no table or view of that name exists in any schema, and only then is the
                    // table built. Each statement below runs in turn on the one shared command, so
                    // a failure stops the loop and leaves earlier tables in place.
                    if (dsSchema.Select($"TABLE_NAME = '{tableName}'").Length == 0)
                    {
                        switch (tableName ?? "")
                        {
                            case "localorders":
                                // localorders holds one row per order. It has an identity key, a
                                // generated uniqueidentifier, the order text, a request id and
                                // bodies; requestdate defaults to the UTC time of insertion.
                                command.CommandText = "CREATE TABLE [localorders] ([id] BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, [uniqueid] UNIQUEIDENTIFIER DEFAULT NEWID() NOT NULL, [production] INT DEFAULT 0, [order] NVARCHAR(255) NOT NULL, [requestdate] DATETIME2(3) DEFAULT GETUTCDATE() NOT NULL, [requestid] UNIQUEIDENTIFIER NOT NULL, [orderstatus] INT DEFAULT 0, [total] DECIMAL(18,4), [clientid] NVARCHAR(50), [server] NVARCHAR(10) DEFAULT NULL, [accepteddate] DATETIME2(3) DEFAULT NULL, [requestbody] NVARCHAR(max), [newrequestbody] NVARCHAR(max) );";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_localorders_id_order_requestdate_status] ON [dbo].[localorders] ([id] ASC, [order] ASC, [requestdate] ASC, [orderstatus] ASC);";
                                command.ExecuteNonQuery();
                                break;

                            case "orderlog":
                                // orderlog holds request columns (endpoint, client IP, request
                                // body) beside response columns (status code, response body,
                                // response time). The following indexes cover time, production,
                                // status and endpoint lookups.
                                command.CommandText = "CREATE TABLE [orderlog] ([id] BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, [timestamp] DATETIME2(3) DEFAULT GETUTCDATE() NOT NULL, [production] INT DEFAULT 0, [order] NVARCHAR(255) NOT NULL, [ordertype] NVARCHAR(255) NOT NULL, [folio] NVARCHAR(255) DEFAULT NULL, [endpoint] NVARCHAR(255) NOT NULL, [requestid] UNIQUEIDENTIFIER NOT NULL, [clientip] NVARCHAR(50) NULL, [requestbody] NVARCHAR(max) NULL, [statuscode] INT NULL, [responsebody] NVARCHAR(max) NULL,[responsetimestamp] DATETIME2(3) DEFAULT NULL);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_orderlog_timestamp] ON [orderlog] ([timestamp] ASC);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_orderlog_production] ON [orderlog] ([production] ASC);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_orderlog_timestamp_order] ON [orderlog] ([timestamp] ASC, [order] ASC);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_orderlog_statuscode] ON [orderlog] ([statuscode] ASC);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_orderlog_Endpoint_Timestamp] ON [orderlog] ([endpoint], [timestamp]);";
                                command.ExecuteNonQuery();
                                break;

                            case "ordertype":
                                command.CommandText = "CREATE TABLE [ordertype] ([id] BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, [description] NVARCHAR(255) NOT NULL );";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_ordertype_id_des] ON [dbo].[ordertype] ([description] ASC);";
                                command.ExecuteNonQuery();
                                // The three order types are sent in one batch. On the new table
                                // their identity ids come out as 1, 2 and 3 in this order.
                                command.CommandText = "INSERT INTO [ordertype] ([description]) VALUES (N'ORDEN WEB ONLINE');";
                                command.CommandText += "INSERT INTO [ordertype] ([description]) VALUES (N'ORDEN WEB LOCAL');";
                                command.CommandText += "INSERT INTO [ordertype] ([description]) VALUES (N'ORDEN WEB EN SITIO');";
                                command.ExecuteNonQuery();
                                break;

                            case "delaytrafficlight":
                                command.CommandText = "CREATE TABLE [delaytrafficlight] ([id] BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, [state] INT, [state_description] NVARCHAR(255), [range_min] NVARCHAR(255), [range_max] NVARCHAR(255), [color] NVARCHAR(7) );";
                                command.ExecuteNonQuery();
                                // The unique constraint on state allows one row per state; the
                                // seeded rows use 1, 2 and 3.
                                command.CommandText = "ALTER TABLE delaytrafficlight ADD CONSTRAINT unique_state UNIQUE (state);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_delaytrafficlight_id_state] ON [delaytrafficlight] ([state] ASC);";
                                command.ExecuteNonQuery();
                                // The seeded ranges are stored as text and follow on from each
                                // other: 0.00 to 5.00, 5.01 to 8.00, then 8.01 to 9999.99, each
                                // row with a seven-character hex color.
                                command.CommandText = "INSERT INTO [delaytrafficlight] ([state],[state_description],[range_min],[range_max],[color]) VALUES (1, N'A tiempo', N'0.00', N'5.00', N'#008000');";
                                command.CommandText += "INSERT INTO [delaytrafficlight] ([state],[state_description],[range_min],[range_max],[color]) VALUES (2, N'Pendiente', N'5.01', N'8.00', N'#FFFF00');";
                                command.CommandText += "INSERT INTO [delaytrafficlight] ([state],[state_description],[range_min],[range_max],[color]) VALUES (3, N'Demorado', N'8.01', N'9999.99', N'#FF0000');";
                                command.ExecuteNonQuery();
                                break;
                                
                            case "h_meals":
                                // h_meals, h_diets and h_dietweeks are the lookup tables that the
                                // two following tables reference.
                                command.CommandText = @"CREATE TABLE h_meals (
    mealid INT IDENTITY(1,1) PRIMARY KEY,
    mealname VARCHAR(50) NOT NULL,
    mealdescription TEXT NULL,
    mealusetimeinterval INT DEFAULT 0 NOT NULL,
    mealstarttime VARCHAR(10) NULL,
    mealendtime VARCHAR(10) NULL

);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_h_meal_lookup] ON [h_meals] (mealname);";
                                command.ExecuteNonQuery();
                                break;
                            case "h_diets":
                                command.CommandText = @"CREATE TABLE h_diets (
    dietid INT IDENTITY(1,1) PRIMARY KEY,
    dietname VARCHAR(50) NOT NULL,
    dietdescription TEXT NULL
);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_h_diets_lookup] ON [h_diets] (dietname);";
                                command.ExecuteNonQuery();
                                break;
                            case "h_dietweeks":
                                command.CommandText = @"CREATE TABLE h_dietweeks (
    dietweekid INT IDENTITY(1,1) PRIMARY KEY,
    dietweekname VARCHAR(50) NOT NULL,
    dietweekdescription TEXT NULL
);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_h_dietweeks_lookup] ON [h_dietweeks] (dietweekname);";
                                command.ExecuteNonQuery();
                                break;
                            case "h_dietweeksprogram":
                                // Each row ties a diet week, a diet and a meal to a weekday and a
                                // five-character plu. Its foreign keys need the three lookup
                                // tables, which the tableNames order creates first.
                                command.CommandText = @"CREATE TABLE h_dietweeksprogram (
    dietweekprogramid INT IDENTITY(1,1) PRIMARY KEY,
    dietweekid INT NOT NULL,
    dietid INT NOT NULL,
    mealid INT NOT NULL,
    weekday TINYINT NOT NULL,
    plu CHAR(5) NOT NULL,
    FOREIGN KEY (dietweekid) REFERENCES h_dietweeks(dietweekid),
    FOREIGN KEY (dietid) REFERENCES h_diets(dietid),
    FOREIGN KEY (mealid) REFERENCES h_meals(mealid)
);";
                                command.ExecuteNonQuery();
                                // Two indexes cover the same five columns in different orders, one
                                // leading with diet and meal, the other with weekday.
                                command.CommandText = "CREATE INDEX [IX_h_dietweeksprogram_lookup] ON [h_dietweeksprogram] (dietweekid, dietid, mealid, weekday, plu);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_h_dietweeksprogram_plus] ON [h_dietweeksprogram] (dietweekid, weekday, mealid, dietid, plu);";
                                command.ExecuteNonQuery();
                                break;
                                
                            case "h_dietweeksactivation":
                                // An activation gives a diet week a start and an end date; its
                                // foreign key needs h_dietweeks.
                                command.CommandText = @"CREATE TABLE h_dietweeksactivation (
    dietweekactivationid INT IDENTITY(1,1) PRIMARY KEY,
    dietweekid INT NOT NULL,
    dietweekactivationstartdate DATE NOT NULL,
    dietweekactivationenddate DATE NOT NULL,
    FOREIGN KEY (dietweekid) REFERENCES h_dietweeks(dietweekid)
);";
                                command.ExecuteNonQuery();
                                command.CommandText = "CREATE INDEX [IX_h_dietweeksactivation_activationid] ON [h_dietweeksactivation] (dietweekid, dietweekactivationstartdate, dietweekactivationenddate);";
                                command.ExecuteNonQuery();
                                break;
                        }
                        Log.Information("Tabla - {tableName} creada en BD {dbName}", tableName, dbName);
                    }
                }
            }
            // Reached only after every name in tableNames has been checked without an exception.
            return true;
        }
        catch (Exception ex)
        {
            // A new GUID is made for each failure and logged beside a fixed loopback IP and an
            // empty path.
            var sessionId = Guid.NewGuid().ToString();
            Log.Error(ex, "CheckCreateBdOrdersAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}",
                ex.Message, sessionId, "127.0.0.1", "");
            return false;
        }
    }
}
