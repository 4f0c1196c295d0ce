/*
 * These xUnit facts run each Service1 web method against a live MySQL database and check the rows
 * it leaves behind. xUnit builds a new class instance for each fact, so each fact gets its own
 * Service1. Each fact first resets the tables it uses by sending raw SQL through the Sql helper,
 * which bypasses Service1. It then calls the method under test and reads the outcome back with
 * group_concat queries. Several facts also check that the service's shared connection is closed
 * afterwards.
 */
using System;
using System.Data;
using Devart.Data.MySql;
using Xunit;

namespace VisaNetService.Tests
{
    // Runs each web method of Service1 against the local visanet database (setup.sh).
    public class Service1Tests
    {
        private readonly Service1 service = new Service1();
        /// <summary>
        /// Local date taken when the instance is built, in the same format the stamped date columns
        /// read back as, so it can be compared with them.
        /// </summary>
        private readonly string today = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// Opens its own MySqlConnector connection on the service's connection string and runs the
        /// text, which may hold several statements. It returns the first column of the first row,
        /// or null when the text returns no rows.
        /// </summary>
        private object Sql(string sql)
        {
            using (var connection = new MySqlConnector.MySqlConnection(service.connectstr))
            {
                connection.Open();
                return new MySqlConnector.MySqlCommand(sql, connection).ExecuteScalar();
            }
        }

        [Fact]
        public void FetchDataReturnsRowsWithUtcDates()
        {
            Sql("delete from user; insert into user (data_v, fio, login) values ('2026-01-02', 'Петров', 'petrov')");
            DataTable table = service.FetchData("select * from user").Tables[0];
            Assert.Equal("Петров", table.Rows[0]["fio"]);
            Assert.Equal(DataSetDateTime.Utc, table.Columns["data_v"].DateTimeMode);
        }

        [Fact]
        public void UpdateAllSetsStatusAndOperatorOnTheGivenRows()
        {
            Sql("delete from anketa; insert into anketa (id, status) values (1, 0), (2, 0), (3, 0)");
            Assert.Equal(0, service.UpdateAll(new[] { "Иванов", "1", "2" }, 2));
            // Rows 1 and 2 get status 1 and operator Иванов, which concatenate to "1Иванов". Row 3
            // keeps status 0, and its null operator becomes '' through ifnull, giving "0".
            Assert.Equal("1Иванов,1Иванов,0", Sql("select group_concat(status, ifnull(operator, '') order by id) from anketa"));
        }

        [Fact]
        public void GetConsulByLoginStampsTheUserOrRefuses()
        {
            Sql("delete from user; insert into user (data_v, fio, login) values ('2020-01-01', 'Петров', 'petrov')");
            Assert.Single(service.GetConsulByLogin("select * from user where login = 'petrov'").Tables[0].Rows);
            // The seeded data_v of 2020-01-01 must now read as today's date.
            Assert.Equal(today, ((DateTime)Sql("select data_v from user")).ToString("yyyy-MM-dd"));
            Exception e = Assert.Throws<Exception>(() => service.GetConsulByLogin("select * from user where login = 'nobody'"));
            Assert.Equal("Нет доступа", e.Message);
        }

        [Fact]
        public void UpdateTableWritesBackAnEditedRow()
        {
            Sql("delete from users; insert into users (id, IsAdmin) values (1, 0), (2, 0)");
            DataSet ds = service.FetchData("select * from users where IsAdmin = 0");
            // The second fetched row, id 2, is edited, so after the update only that row reads 1:
            // "0,1".
            ds.Tables[0].Rows[1]["IsAdmin"] = 1;
            service.UpdateTable(ds);
            Assert.Equal("0,1", Sql("select group_concat(IsAdmin order by id) from users"));
            Assert.Equal(ConnectionState.Closed, service.connection.State);
        }

        [Fact]
        public void AddTableInsertsTheAddedRowsIntoAnEmptyTable()
        {
            Sql("delete from visa_sr_copy");
            DataSet ds = service.FetchData("select * from visa_sr_copy");
            // The first column is left null and the second gets the name. The fact only checks fio
            // afterwards.
            ds.Tables[0].Rows.Add(null, "Сидоров");
            service.AddTable(ds);
            Assert.Equal("Сидоров", Sql("select group_concat(fio) from visa_sr_copy"));
            Assert.Equal(ConnectionState.Closed, service.connection.State);
        }

        [Fact]
        public void DelRecDeletesOnlyThatBarcode()
        {
            Sql("delete from anketa; insert into anketa (barcode) values ('A1'), ('A2')");
            service.DelRec("A1");
            Assert.Equal("A2", Sql("select group_concat(barcode) from anketa"));
            Assert.Equal(ConnectionState.Closed, service.connection.State);
        }

        [Fact]
        public void WriteToBazaRunsTheStatementAndMarksThePaidRows()
        {
            Sql("delete from anketa; delete from visa_sr; insert into visa_sr (id, tulov_s, tulov_fr, tulov_mv, edit1) values (1, 5, 5, 5, 0), (2, 5, 5, 5, 0), (3, 5, 5, 5, 0)");
            // The list "1,2" with amount 150 sets rows 1 and 2 to tulov_s 150, tulov_fr and
            // tulov_mv 0, edit1 1 and today's date.
            service.WriteToBaza("insert into anketa (barcode) values ('W1')", "1,2", "150");
            // An empty list marks no row, but the statement still runs, so W2 is inserted and row
            // 3 keeps 5, 5, 5, 0 with an empty date.
            service.WriteToBaza("insert into anketa (barcode) values ('W2')", "", "999");
            Assert.Equal("W1,W2", Sql("select group_concat(barcode order by id) from anketa"));
            Assert.Equal("150.00 0.00 0.00 1 " + today + ",150.00 0.00 0.00 1 " + today + ",5.00 5.00 5.00 0 ",
                Sql("select group_concat(concat_ws(' ', tulov_s, tulov_fr, tulov_mv, edit1, ifnull(date_edit1, '')) order by id) from visa_sr"));
        }

        [Fact]
        public void WriteStRunsTheStatementOrThrowsTheServerMessage()
        {
            Sql("delete from anketa");
            // The value '12:30' goes through the colon-to-@ rewrite unchanged because no parameter
            // named 30 exists.
            service.WriteSt("insert into anketa (barcode) values ('12:30')");
            Assert.Equal("12:30", Sql("select barcode from anketa"));
            Exception e = Assert.Throws<Exception>(() => service.WriteSt("insert into nowhere"));
            // The server's own syntax error text reaches the caller as the exception message.
            Assert.Contains("SQL syntax", e.Message);
        }

        [Fact]
        public void UpdateDataSetWritesAddedAndModifiedRows()
        {
            Sql("delete from visa_sr_copy; insert into visa_sr_copy (id, fio) values (1, 'old')");
            var da = new MySqlDataAdapter("select * from visa_sr_copy", service.connectstr);
            // Constructing the builder attaches it to the adapter, so Update can generate insert
            // and update commands from the select.
            var cb = new MySqlCommandBuilder(da);
            var ds = new DataSet();
            da.Fill(ds, "visa_sr_copy");
            // The first call happens while no row has changed. The edit and the new row that
            // follow must both be written by the second call, giving "Петров,Сидоров".
            service.UpdateDataSet(da, ds, "visa_sr_copy");
            ds.Tables[0].Rows[0]["fio"] = "Петров";
            ds.Tables[0].Rows.Add(2, "Сидоров");
            service.UpdateDataSet(da, ds, "visa_sr_copy");
            Assert.Equal("Петров,Сидоров", Sql("select group_concat(fio order by id) from visa_sr_copy"));
        }
    }
}
