/*
 * Exercises the database browser view model and the network capture page against live database
 * servers and this machine's adapters, taking the view models from the container. The connection
 * test follows a card from discovery through the editor's failing and passing tests to a save,
 * then reads it back through a second view model. The grid and catalogue tests create a table
 * under a random name, reach it through RunQueryCommand and the schema tree, and drop it last. A
 * wrapper service upper-cases the column labels of table lists to check that the browser reads
 * them whatever their case. The designer tests compare generated SQL, and the capture tests poll
 * the packet counters in bounded loops before stopping.
 */
using Lorlato.App.ViewModels;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Databases;
using Lorlato.Tests.Infrastructure.Databases;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>The Databases view and the network capture page, through the view models the container builds.</summary>
public sealed partial class WorkspaceFeatureTests
{
    [Fact]
    public async Task Discovered_postgres_is_tested_in_the_editor_with_the_servers_answer_and_saved()
    {
        // DatabaseServiceTests.Server gives the profile of the engine's running server; its port
        // is what singles out the matching card, since discovery can list other PostgreSQL
        // endpoints as well.
        var server = DatabaseServiceTests.Server(DatabaseEngine.PostgreSql);
        var databases = NewViewModel().Databases;
        await databases.DiscoverConnectionsCommand.ExecuteAsync(null);
        var card = Assert.Single(databases.Connections, c => c.Profile.Engine == DatabaseEngine.PostgreSql && c.Profile.Port == server.Port);

        databases.EditConnectionCommand.Execute(card);
        var editor = databases.Editor!;
        (editor.Database, editor.Username, editor.AdditionalOptions) = (server.Database!, server.Username, "Password=wrong");
        await editor.TestCommand.ExecuteAsync(null);
        Assert.False(editor.TestSucceeded);
        Assert.Contains("password authentication failed", editor.TestResult);
        // Restoring the server's real options makes the second test pass; TestResult is given as
        // the assertion message so a failure shows the server's answer.
        editor.AdditionalOptions = server.AdditionalOptions!;
        await editor.TestCommand.ExecuteAsync(null);
        Assert.True(editor.TestSucceeded, editor.TestResult);
        // A completed save closes the editor, so a null Editor shows the save went through.
        await databases.SaveConnectionCommand.ExecuteAsync(null);
        Assert.Null(databases.Editor);

        // The next start reads the saved card and opens it.
        var next = NewViewModel().Databases;
        await next.ReloadConnectionsCommand.ExecuteAsync(null);
        // Matching on Profile.Id shows the saved card kept the identity of the discovered one.
        var saved = Assert.Single(next.Connections, c => c.Profile.Id == card.Profile.Id);
        await next.OpenConnectionCommand.ExecuteAsync(saved);
        // OpenColor is the state colour a successful open sets, and Accounts is filled from the
        // server, so the test user must be among them.
        Assert.Equal(DatabaseConnectionCard.OpenColor, saved.StateColor);
        Assert.Contains(next.Accounts, a => a.Name == server.Username);
    }

    [Fact]
    public async Task Cell_edited_in_the_mariadb_grid_is_saved_and_read_back()
    {
        var databases = NewViewModel().Databases;
        // This card is built straight from the server profile and added without discovery.
        var card = new DatabaseConnectionCard(DatabaseServiceTests.Server(DatabaseEngine.MariaDb));
        databases.Connections.Add(card);
        // A prefix letter and eight hex digits of a new GUID give a name such as "g3f9a1c07":
        // unique per run, so repeated or parallel runs do not collide, and it starts with a
        // letter, so it is a valid unquoted identifier.
        var table = "g" + Guid.NewGuid().ToString("N")[..8];
        await databases.OpenConnectionCommand.ExecuteAsync(card);
        // Both statements go in one query text; a null grid error shows the whole batch ran.
        databases.QueryText = $"CREATE TABLE {table} (id INT PRIMARY KEY, label VARCHAR(20)); INSERT INTO {table} VALUES (1, 'lamp'), (2, 'fan')";
        await databases.RunQueryCommand.ExecuteAsync(null);
        Assert.Null(databases.Grid.Error);

        // What selecting the table in the schema tree does.
        async Task Browse()
        {
            await databases.OpenConnectionCommand.ExecuteAsync(card);
            var node = Assert.Single(databases.Tables, t => t.TableName == table);
            (databases.ActiveSchema, databases.CurrentTable) = (node.Schema, node.TableName);
            await databases.BrowseTableCommand.ExecuteAsync(table);
        }
        await Browse();
        // Row 1 is the second inserted row (2, 'fan') and cell 1 its label; the primary-key check
        // shows the row can be located by id when the change is saved.
        databases.Grid.Rows[1].Cells[1].Text = "heater";
        Assert.True(databases.Grid.Rows[1].Identity.HasPrimaryKey);
        await databases.SaveChangesCommand.ExecuteAsync(null);
        Assert.Null(databases.Error);

        // Browsing again reads the rows from the server, so "lamp", "heater" shows the edit was
        // stored, not just kept in the grid.
        await Browse();
        Assert.Equal(["lamp", "heater"], databases.Grid.Rows.Select(r => r.Cells[1].Text));
        // The table is dropped last so the shared server is left as it was.
        databases.QueryText = $"DROP TABLE {table}";
        await databases.RunQueryCommand.ExecuteAsync(null);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Cockroach_connection_lists_the_columns_of_its_tables_and_the_accounts_also_under_oracles_upper_case_labels(bool upperCaseLabels)
    {
        // CockroachDB answers PostgreSQL's catalogue; the PostgreSQL server CI starts stands for it. No Oracle
        // server runs here either: the labels Oracle gives unquoted aliases (NAME, KIND) are put on that table list.
        var server = DatabaseServiceTests.Server(DatabaseEngine.CockroachDb);
        // With upper-case labels the view model is built by hand over the wrapper and the
        // container's workspace and discovery services; otherwise it comes from the container
        // unchanged.
        var databases = upperCaseLabels
            ? new DatabaseBrowserViewModel(new UpperCaseTableLabels(_provider.GetRequiredService<IDatabaseService>()),
                _provider.GetRequiredService<IWorkspaceService>(), _provider.GetRequiredService<DatabaseDiscoveryService>())
            : NewViewModel().Databases;
        var card = new DatabaseConnectionCard(server);
        databases.Connections.Add(card);
        var table = "c" + Guid.NewGuid().ToString("N")[..8];
        await databases.OpenConnectionCommand.ExecuteAsync(card);
        databases.QueryText = $"CREATE TABLE {table} (id INTEGER PRIMARY KEY, label VARCHAR(20))";
        await databases.RunQueryCommand.ExecuteAsync(null);

        // A second open refreshes Tables after the CREATE, so the new table and its columns are
        // listed.
        await databases.OpenConnectionCommand.ExecuteAsync(card);
        var node = Assert.Single(databases.Tables, t => t.TableName == table);
        // Each child node of a table carries one column; the tuples compare name, reported type
        // and primary-key flag in column order.
        Assert.Equal([("id", "integer", true), ("label", "character varying", false)],
            node.Children.Select(c => (c.Column!.Name, c.Column.DataType, c.Column.IsPrimaryKey)));
        Assert.Contains(databases.Accounts, a => a.Name == server.Username);
        databases.QueryText = $"DROP TABLE {table}";
        await databases.RunQueryCommand.ExecuteAsync(null);
    }

    /// <summary>The service the container builds, its table lists labelled in upper case as Oracle labels them.</summary>
    private sealed class UpperCaseTableLabels(IDatabaseService real) : IDatabaseService
    {
        /// <summary>
        /// Only this member changes anything: it awaits the wrapped service and upper-cases each
        /// column name of the result in place, returning the same result object; the others pass
        /// straight through.
        /// </summary>
        public async Task<DatabaseQueryResult> ListTablesAsync(DatabaseConnectionProfile profile, string? schema = null, CancellationToken cancellationToken = default)
        {
            var result = await real.ListTablesAsync(profile, schema, cancellationToken);
            result.Columns.ForEach(c => c.Name = c.Name.ToUpperInvariant());
            return result;
        }

        public Task<DatabaseConnectionResult> TestConnectionAsync(DatabaseConnectionProfile profile) => real.TestConnectionAsync(profile);
        public Task<IReadOnlyList<string>> ListSchemasAsync(DatabaseConnectionProfile profile, CancellationToken cancellationToken = default) => real.ListSchemasAsync(profile, cancellationToken);
        public Task<DatabaseQueryResult> BrowseTableAsync(DatabaseConnectionProfile profile, DatabaseTableBrowseRequest request, CancellationToken cancellationToken = default) => real.BrowseTableAsync(profile, request, cancellationToken);
        public Task<DatabaseQueryResult> ExecuteQueryAsync(DatabaseConnectionProfile profile, string sql, IReadOnlyDictionary<string, object?>? parameters = null, DatabaseQueryOptions? options = null, CancellationToken cancellationToken = default) => real.ExecuteQueryAsync(profile, sql, parameters, options, cancellationToken);
        public Task<DatabaseQueryResult> ApplyRowEditAsync(DatabaseConnectionProfile profile, DatabaseRowEditRequest request, CancellationToken cancellationToken = default) => real.ApplyRowEditAsync(profile, request, cancellationToken);
    }

    /// <summary>
    /// The expected SQL shows where each command lands: the added column goes to table_2, the later
    /// table, and the relationship gives table_2 a foreign key on id referencing table_1.
    /// </summary>
    [Fact]
    public void Designer_writes_the_sql_of_two_related_tables()
    {
        var designer = NewViewModel().Databases.Designer;
        designer.AddTableCommand.Execute(null);
        designer.AddTableCommand.Execute(null);
        designer.AddColumnCommand.Execute(null);
        designer.AddRelationshipCommand.Execute("table_1");

        // Line endings are normalised to "\n" so the comparison holds whatever newline the
        // platform writes.
        Assert.Equal(
            "CREATE TABLE \"table_1\" (\n  \"id\" integer PRIMARY KEY GENERATED BY DEFAULT AS IDENTITY\n)\n\n"
            + "CREATE TABLE \"table_2\" (\n  \"id\" integer PRIMARY KEY GENERATED BY DEFAULT AS IDENTITY,\n  \"column_2\" varchar(255),\n"
            + "  CONSTRAINT \"fk_id_table_1\" FOREIGN KEY (\"id\") REFERENCES \"table_1\" (\"id\")\n)",
            designer.GeneratedSql.ReplaceLineEndings("\n"));
        Assert.Equal("Ready to create.", designer.ValidationText);
    }

    [Fact]
    public void Designer_names_a_table_added_after_a_removal_apart_from_the_ones_left()
    {
        var designer = NewViewModel().Databases.Designer;
        designer.AddTableCommand.Execute(null);
        designer.AddTableCommand.Execute(null);
        designer.RemoveTableCommand.Execute(designer.Tables[0]);
        designer.AddTableCommand.Execute(null);

        // After table_1 is removed, the next table is named table_3, apart from the remaining
        // table_2, rather than taking the freed table_1 name.
        Assert.Equal(["table_2", "table_3"], designer.Tables.Select(t => t.Name));
    }

    [Fact]
    public async Task Simulated_capture_fills_the_talkers_and_the_protocol_mix()
    {
        var network = _provider.GetRequiredService<NetworkViewModel>();
        network.StartSimulatedCapture();
        // Polls at most 50 times at 100 ms, about five seconds, stopping early once 20 packets are
        // counted.
        for (var i = 0; i < 50 && network.TotalPackets < 20; i++) await Task.Delay(100);
        network.StopCapture();

        Assert.True(network.TotalPackets >= 20, "no simulated packets were counted");
        Assert.NotEmpty(network.TopTalkers);
        Assert.Contains(network.ProtocolBars, p => p.Protocol == "TCP" && p.Width > 0);
        Assert.Contains("simulated", network.StatusText);
    }

    [Fact]
    public async Task Live_capture_stays_on_the_chosen_adapter_and_reports_every_packet_it_counted()
    {
        var network = _provider.GetRequiredService<NetworkViewModel>();
        network.OpenPage();
        // Where real capture cannot run, the test only checks that an explanation is shown and
        // returns.
        if (!network.IsRealCaptureAvailable)
        {
            Assert.NotEmpty(network.CaptureUnavailableMessage);
            return;
        }
        // "lo" is the Linux loopback adapter; Assert.Single requires exactly one such entry.
        network.SelectedInterface = Assert.Single(network.Interfaces, i => i.Id == "lo");

        network.StartCapture();
        Assert.Contains(network.SelectedInterface, network.Interfaces);
        Assert.Equal("lo", network.SelectedInterface!.Id);
        using (var udp = new System.Net.Sockets.UdpClient())
        {
            for (var i = 0; i < 200 && network.TotalPackets <= 500; i++)
            {
                for (var j = 0; j < 10; j++) await udp.SendAsync(new byte[16], "127.0.0.1", 9);
                await Task.Delay(50);
            }
        }
        network.StopCapture();

        Assert.Contains(network.Packets, p => p.Protocol == "UDP" && p.Destination == "127.0.0.1");
        // More packets counted than listed shows the list keeps only part of the capture while the
        // status text reports the full count and byte total.
        Assert.True(network.TotalPackets > network.Packets.Count, $"{network.TotalPackets} packets counted");
        Assert.Equal($"Capture stopped. {network.TotalPackets:N0} packet(s), {network.TotalBytes:N0} bytes captured.", network.StatusText);
    }
}
