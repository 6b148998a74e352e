/*
 * Settles infringement payments with two upstream sources over HTTP and records each outcome in
 * MySQL. LoadInfringements runs a caller-supplied query and splits its rows by source into an
 * IForce list and an eNatis list. The Process methods then post each row, one request at a time,
 * to the matching endpoint under Constants.IFORCE_ENATIS_API_BASE_URL. A 200 reply marks the
 * transaction SETTLED and the infringement approved; any other reply stores the source's error
 * text, read through ReadError, and raises or resets intSettlementTries. The overloads that take a
 * second list also collect rows whose try count passes 3, and every command and log entry goes
 * through one shared connection.
 */
using System;
using System.Net.Http;
using System.Net;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using classes;
using Model;
using Model.ResponseModel;

public class PaymentService
{
    /// <summary>
    /// The one connection used by every command here and by the logger. No method opens or closes
    /// it, so the caller must hand in an open connection.
    /// </summary>
    private MySqlConnection con;
    private Logger logger;
    public PaymentService(MySqlConnection con)
    {
        this.con = con;
        // The logger writes through the same connection object, so log entries and payment updates
        // share it.
        logger = new Logger(con);
    }
    /// <summary>
    /// Appends to the two caller-owned lists without clearing them, so rows from earlier calls
    /// stay. Returns whether the query gave any rows at all.
    /// </summary>
    public Boolean LoadInfringements(string statement, List<InfringementPayment> iForceInfridgments, List<InfringementPayment> eNatisInfridgments)
    {
        MySqlCommand cmd = new MySqlCommand()
        {
            Connection = con,
            CommandText = statement
        };
        cmd.ExecuteNonQuery();
        // The reader is closed on both branches below. A MySQL connection allows one open reader
        // at a time, and the Process methods reuse this connection for their commands.
        MySqlDataReader rdr = cmd.ExecuteReader();
        if (rdr.HasRows)
        {
            while (rdr.Read())
            {
                // The source test upper-cases the value before comparing. 'iForce' or 'IFORCE'
                // goes to the IForce list, while 'eNatis', an empty value or anything else falls
                // to the eNatis list.
                if (string.Equals(rdr["strInfringementSource"].ToString().ToUpper(), "IFORCE"))
                {
                    // InfringementID, TransactionID and intSettlementTries must hold values,
                    // because Convert.ToInt32 throws on a DBNull. A string in strAmount must parse
                    // as a number in the current culture.
                    iForceInfridgments.Add(new InfringementPayment()
                    {
                        InfringementID = Convert.ToInt32(rdr["InfringementID"]),
                        TransactionId = Convert.ToInt32(rdr["TransactionID"]),
                        NoticeNumber = rdr["strInfringementNumber"].ToString(),
                        strStatus = rdr["strStatus"].ToString(),
                        PaymentAmount = Convert.ToDouble(rdr["strAmount"]),
                        PaymentDate = rdr["dtPaid"].ToString(),
                        IssuingAuthority = rdr["strIssuingAuthority"].ToString(),
                        ReceiptNumber = rdr["strRecieptNumber"].ToString(),
                        PaymentProvider = 1,
                        IntSettlementTries = Convert.ToInt32(rdr["intSettlementTries"])
                    });
                }
                else
                {   
                    // Built from the same columns as the IForce entry, PaymentProvider included,
                    // so only the list the row lands in differs.
                    eNatisInfridgments.Add(new InfringementPayment()
                    {
                        InfringementID = Convert.ToInt32(rdr["InfringementID"]),                        
                        TransactionId = Convert.ToInt32(rdr["TransactionID"]),
                        NoticeNumber = rdr["strInfringementNumber"].ToString(),
                        strStatus = rdr["strStatus"].ToString(),
                        PaymentAmount = Convert.ToDouble(rdr["strAmount"]),
                        PaymentDate = rdr["dtPaid"].ToString(),
                        IssuingAuthority = rdr["strIssuingAuthority"].ToString(),
                        ReceiptNumber = rdr["strRecieptNumber"].ToString(),
                        PaymentProvider = 1,
                        IntSettlementTries = Convert.ToInt32(rdr["intSettlementTries"])
                    });
                }
            }
            rdr.Close();
            return true;
        }
        else
        {
            rdr.Close();
            // With no rows, the lists are left untouched and false tells the caller there is
            // nothing to send.
            return false;
        }
    }
    /// <summary>
    /// Retry pass for eNatis rows. Each failure raises the try count by one from the value loaded
    /// with the row, and rows whose new count exceeds 3 are added to problemInfridgments. Only
    /// errors from the HTTP send and read are caught; every path that finishes returns true.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> ProcessENatisPayments(List<InfringementPayment> infridgments, List<InfringementPayment> problemInfridgments)
    {
        string query = "";
        string sourceResponse = "";
        // One client per call, disposed when the method ends. Server certificate checks go through
        // Helper.ServerCertificateCustomValidation.
        HttpClientHandler httpClientHandler = new HttpClientHandler()
        {
            ServerCertificateCustomValidationCallback = Helper.ServerCertificateCustomValidation,
        };
        using HttpClient client = new HttpClient(httpClientHandler) { BaseAddress = new Uri(Constants.IFORCE_ENATIS_API_BASE_URL) };
        string jsonInfringement = "";
        StringContent content;
        string responseBody = "";
        // One command object is reused for every statement in the loop, so its text and parameters
        // are overwritten at each step.
        MySqlCommand cmd = new MySqlCommand();
        cmd.Connection = con;
        HttpResponseMessage eNatisResponse;
        foreach (var row in infridgments)
        {
            // The eNatis body carries only the notice number and the amount.
            PayEnatisInfringement infringment = new PayEnatisInfringement()
            {
                infringementNoticeNumber = row.NoticeNumber,
                amount = row.PaymentAmount
            };
            jsonInfringement = Newtonsoft.Json.JsonConvert.SerializeObject(infringment);
            content = new StringContent(jsonInfringement, Encoding.UTF8, "application/json");
            try
            {
                eNatisResponse = await client.PostAsync("infringement/payinfringement", content);
                responseBody = await eNatisResponse.Content.ReadAsStringAsync();
            }
            catch (Exception eNatisEx)
            {
                // On a send or read failure the row is skipped with no database write, so its try
                // count and statuses stay as loaded.
                logger.WriteLog("Cronjob Payment To Source", eNatisEx.Message, $"Transaction: {row.TransactionId}", "LORVAFEN");
                continue;
            }
            // The request JSON is logged only once a reply has arrived, whatever its status.
            logger.WriteLog("Cronjob Payment To Source", jsonInfringement, $"Transaction: {row.TransactionId}", "LORVAFEN");
            // Only exactly 200 counts as success. A 201, a 204 or any other code takes the failure
            // branch.
            if (eNatisResponse.StatusCode == HttpStatusCode.OK)
            {
                // The transaction is settled before the reply body is parsed. If parsing throws,
                // the transaction stays settled while this row's infringement update never runs.
                query = $"Update transaction SET intPaid = 'SETTLED', strStatus = 'Source Approved Payment' ,dtLastEdit = NOW() WHERE TransactionID = '{row.TransactionId}'";
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                ENatisPaymentResponse enatisResonse = JsonConvert.DeserializeObject<ENatisPaymentResponse>(responseBody);
                sourceResponse = $"PayResult: {enatisResonse.payResult}. InvoiceNumber: {enatisResonse.invoiceNumber} ReceiptNumber: {enatisResonse.receiptNumber}";
                // Built here but run by the shared step after the if, which binds @sourceResponse.
                query = $"UPDATE infringement set strStatus = 'Source Approved Payment', strSourceResponse = @sourceResponse WHERE InfringementID = {row.InfringementID}";
            }
            else
            {
                // The count starts from the loaded value. A row loaded with 3 tries writes 4 and,
                // being over 3, joins the problem list; a row loaded with 2 writes 3 and does not.
                int currentSettlementtries = row.IntSettlementTries + 1;
                ErrorResponse errorBody = ReadError(eNatisResponse, responseBody);
                // The message is passed through Helper.CleanInput before it is logged and stored.
                string formattedErrorMesssage = Helper.CleanInput(errorBody.message);
                logger.WriteLog("Cronjob Payment To Source", $"StatusCode: {errorBody.statusCode}. Description: {formattedErrorMesssage}", $"Transaction: {row.TransactionId}", "LORVAFEN");
                sourceResponse = $"StatusCode: {errorBody.statusCode}. Description: {formattedErrorMesssage}";
                // In this overload a failure changes neither the transaction status nor the
                // infringement status; only the count and the stored response change.
                query = $"UPDATE infringement set intSettlementTries  = {currentSettlementtries}, strSourceResponse = @sourceResponse WHERE InfringementID = {row.InfringementID}";
                if (currentSettlementtries > 3)
                {
                    problemInfridgments.Add(row);
                }
            }
            cmd.CommandText = query;
            // Clearing is needed because the command is reused. Without it, each row would add
            // another @sourceResponse on top of the previous row's.
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@sourceResponse", sourceResponse);
            cmd.ExecuteNonQuery();
        }
        return true;
    }
    /// <summary>
    /// First-pass variant with no problem list and no request log. A failure resets
    /// intSettlementTries to 1 instead of adding to the loaded count, and marks both the
    /// transaction and the infringement 'Source Failed Payment'.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> ProcessENatisPayments(List<InfringementPayment> infridgments)
    {
        string query = "";
        string sourceResponse = "";
        HttpClientHandler httpClientHandler = new HttpClientHandler()
        {
            ServerCertificateCustomValidationCallback = Helper.ServerCertificateCustomValidation,
        };
        using HttpClient client = new HttpClient(httpClientHandler) { BaseAddress = new Uri(Constants.IFORCE_ENATIS_API_BASE_URL) };
        string responseBody = "";
        MySqlCommand cmd = new MySqlCommand();
        cmd.Connection = con;
        HttpResponseMessage eNatisResponse;
        foreach (var row in infridgments)
        {
            PayEnatisInfringement infringment = new PayEnatisInfringement()
            {
                infringementNoticeNumber = row.NoticeNumber,
                amount = row.PaymentAmount
            };
            StringContent content = new StringContent(JsonConvert.SerializeObject(infringment), Encoding.UTF8, "application/json");
            try
            {
                eNatisResponse = await client.PostAsync("infringement/payinfringement", content);
                responseBody = await eNatisResponse.Content.ReadAsStringAsync();
            }
            catch (Exception eNatisEx)
            {
                logger.WriteLog("Cronjob Payment To Source", eNatisEx.Message, $"Transaction: {row.TransactionId}", "LORVAFEN");
                continue;
            }
            if (eNatisResponse.StatusCode == HttpStatusCode.OK)
            {
                query = $"Update transaction SET intPaid = 'SETTLED', strStatus = 'Source Approved Payment', dtLastEdit = NOW() WHERE TransactionID = '{row.TransactionId}'";
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                ENatisPaymentResponse enatisResonse = JsonConvert.DeserializeObject<ENatisPaymentResponse>(responseBody);
                sourceResponse = $"PayResult: {enatisResonse.payResult}. InvoiceNumber: {enatisResonse.invoiceNumber} ReceiptNumber: {enatisResonse.receiptNumber}";
                query = $"UPDATE infringement set strStatus = 'Source Approved Payment', strSourceResponse = @sourceResponse WHERE InfringementID = {row.InfringementID}";
            }
            else
            {
                ErrorResponse errorBody = ReadError(eNatisResponse, responseBody);
                string formattedErrorMesssage = Helper.CleanInput(errorBody.message);
                logger.WriteLog("Cronjob Payment To Source", $"StatusCode: {errorBody.statusCode}. Description: {formattedErrorMesssage}", $"Transaction: {row.TransactionId}", "LORVAFEN");
                // The transaction update runs at once, which frees cmd for the infringement update
                // run by the shared final step.
                query = $"Update transaction SET strStatus = 'Source Failed Payment', dtLastEdit = NOW() WHERE TransactionID = '{row.TransactionId}'";
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                sourceResponse = $"StatusCode: {errorBody.statusCode}. Description: {formattedErrorMesssage}";
                // Fixed at 1, whatever IntSettlementTries was loaded; the two-list overload adds
                // to this count.
                query = $"UPDATE infringement set intSettlementTries  = 1, strStatus = 'Source Failed Payment', strSourceResponse = @sourceResponse WHERE InfringementID = {row.InfringementID}";
            }
            cmd.CommandText = query;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@sourceResponse", sourceResponse);
            cmd.ExecuteNonQuery();
        }
        return true;
    }
    /// <summary>
    /// Retry pass for IForce rows, following the same flow as the eNatis retry overload. A failure
    /// here also marks the transaction and the infringement 'Source Failed Payment', and the error
    /// message is stored without Helper.CleanInput.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> ProcessIForcePayments(List<InfringementPayment> infridgments, List<InfringementPayment> problemInfridgments)
    {
        string query = "";
        string sourceResponse = "";
        HttpClientHandler httpClientHandler = new HttpClientHandler()
        {
            ServerCertificateCustomValidationCallback = Helper.ServerCertificateCustomValidation,

        };
        using HttpClient client = new HttpClient(httpClientHandler) { BaseAddress = new Uri(Constants.IFORCE_ENATIS_API_BASE_URL) };
        StringContent content;
        string responseBody = "";
        MySqlCommand cmd = new MySqlCommand();
        cmd.Connection = con;
        HttpResponseMessage iForceResponse;
        foreach (var row in infridgments)
        {
            // freshFine, paymentProvider 1 and terminalId 0 are fixed for every row. paymentDate
            // is rebuilt from the dtPaid text: DateTime.Parse reads it in the current culture and
            // 'o' writes the round-trip ISO 8601 form. The parse sits outside the try, so an empty
            // or unreadable date throws out of the loop and ends the run for all later rows.
            PayIForceInfringement infringment = new PayIForceInfringement()
            {
                freshFine = true,
                issuingAuthorityCode = row.IssuingAuthority,
                noticeNumber = row.NoticeNumber,
                paymentAmount = row.PaymentAmount,
                paymentDate = DateTime.Parse(row.PaymentDate).ToString("o"),
                paymentProvider = 1,
                terminalId = 0,
                receiptNumber = row.ReceiptNumber
            };
            string jsonInfringement = JsonConvert.SerializeObject(infringment);
            content = new StringContent(jsonInfringement, Encoding.UTF8, "application/json");
            try
            {
                iForceResponse = await client.PostAsync("IForce/registerpayment", content);
                responseBody = await iForceResponse.Content.ReadAsStringAsync();
            }
            catch (Exception iForceEx)
            {
                logger.WriteLog("Cronjob Payment To Source", iForceEx.Message, $"Transaction: {row.TransactionId}", "LORVAFEN");
                continue;
            }
            // As in the eNatis retry, the request JSON is logged only after a reply.
            logger.WriteLog("Cronjob Payment To Source", jsonInfringement, $"Transaction: {row.TransactionId}", "LORVAFEN");
            if (iForceResponse.StatusCode == HttpStatusCode.OK)
            {
                query = $"Update transaction SET intPaid = 'SETTLED', strStatus = 'Source Approved Payment', dtLastEdit = NOW() WHERE TransactionID = '{row.TransactionId}'";
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                IForcePaymentResponse iForcePaymentResponse = JsonConvert.DeserializeObject<IForcePaymentResponse>(responseBody);
                // The source's own transactionId and resultDescription are logged, then stored as
                // the infringement's source response.
                logger.WriteLog("Cronjob Payment To Source", "TransactionID: " + iForcePaymentResponse.transactionId + ". ResultDescription: " + iForcePaymentResponse.resultDescription, $"Transaction: {row.TransactionId}", "LORVAFEN");
                sourceResponse = $"TransactionID: {iForcePaymentResponse.transactionId}. ResultDescription: {iForcePaymentResponse.resultDescription}";
                query = $"UPDATE infringement set strStatus = 'Source Approved Payment', strSourceResponse = @sourceResponse WHERE InfringementID = {row.InfringementID}";
            }
            else
            {
                // Counted as in the eNatis retry: a row loaded with 3 tries writes 4 and goes to
                // the problem list.
                int currentSettlementtries = row.IntSettlementTries + 1;
                ErrorResponse errorBody = ReadError(iForceResponse, responseBody);
                logger.WriteLog("Cronjob Payment To Source", $"StatusCode: {errorBody.statusCode}. Description: {errorBody.message}", $"Transaction: {row.TransactionId}", "LORVAFEN");
                // Run at once so that cmd is free for the infringement update done by the shared
                // step below.
                query = $"Update transaction SET strStatus = 'Source Failed Payment', dtLastEdit = NOW() WHERE TransactionID = '{row.TransactionId}'";
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                sourceResponse = $"StatusCode: {errorBody.statusCode}. Description: {errorBody.message}";
                query = $"UPDATE infringement set intSettlementTries  = {currentSettlementtries}, strStatus = 'Source Failed Payment', strSourceResponse = @sourceResponse WHERE InfringementID = {row.InfringementID}";
                if (currentSettlementtries > 3)
                {
                    problemInfridgments.Add(row);
                }
            }
            cmd.CommandText = query;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@sourceResponse", sourceResponse);
            cmd.ExecuteNonQuery();
        }
        return true;
    }
    /// <summary>
    /// First-pass IForce variant with no request log and no problem list. A failure sets the try
    /// count to 1 and both statuses to 'Source Failed Payment'.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> ProcessIForcePayments(List<InfringementPayment> infridgments)
    {
        string query = "";
        string sourceResponse = "";
        HttpClientHandler httpClientHandler = new HttpClientHandler()
        {
            ServerCertificateCustomValidationCallback = Helper.ServerCertificateCustomValidation,
        };
        using HttpClient client = new HttpClient(httpClientHandler) { BaseAddress = new Uri(Constants.IFORCE_ENATIS_API_BASE_URL) };
        StringContent content;
        string responseBody = "";
        MySqlCommand cmd = new MySqlCommand();
        cmd.Connection = con;
        HttpResponseMessage iForceResponse;
        foreach (var row in infridgments)
        {
            PayIForceInfringement infringment = new PayIForceInfringement()
            {
                freshFine = true,
                issuingAuthorityCode = row.IssuingAuthority,
                noticeNumber = row.NoticeNumber,
                paymentAmount = row.PaymentAmount,
                paymentDate = DateTime.Parse(row.PaymentDate).ToString("o"),
                paymentProvider = 1,
                terminalId = 0,
                receiptNumber = row.ReceiptNumber
            };
            content = new StringContent(JsonConvert.SerializeObject(infringment), Encoding.UTF8, "application/json");
            try
            {
                iForceResponse = await client.PostAsync("IForce/registerpayment", content);
                responseBody = await iForceResponse.Content.ReadAsStringAsync();
            }
            catch (Exception iForceEx)
            {
                logger.WriteLog("Cronjob Payment To Source", iForceEx.Message, $"Transaction: {row.TransactionId}", "LORVAFEN");
                continue;
            }
            if (iForceResponse.StatusCode == HttpStatusCode.OK)
            {
                query = $"Update transaction SET intPaid = 'SETTLED', strStatus = 'Source Approved Payment', dtLastEdit = NOW() WHERE TransactionID = '{row.TransactionId}'";
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                IForcePaymentResponse iForcePaymentResponse = JsonConvert.DeserializeObject<IForcePaymentResponse>(responseBody);
                logger.WriteLog("Cronjob Payment To Source", "TransactionID: " + iForcePaymentResponse.transactionId + ". ResultDescription: " + iForcePaymentResponse.resultDescription, $"Transaction: {row.TransactionId}", "LORVAFEN");
                sourceResponse = $"TransactionID: {iForcePaymentResponse.transactionId}. ResultDescription: {iForcePaymentResponse.resultDescription}";
                query = $"UPDATE infringement set strStatus = 'Source Approved Payment', strSourceResponse = @sourceResponse WHERE InfringementID = {row.InfringementID}";
            }
            else
            {
                ErrorResponse errorBody = ReadError(iForceResponse, responseBody);
                logger.WriteLog("Cronjob Payment To Source", $"StatusCode: {errorBody.statusCode}. Description: {errorBody.message}", $"Transaction: {row.TransactionId}", "LORVAFEN");
                sourceResponse = $"StatusCode: {errorBody.statusCode}. Description: {errorBody.message}";
                // Here the infringement update runs inside the branch, and the transaction update
                // is left for the shared step. That step still binds @sourceResponse, which the
                // transaction statement does not use.
                query = $"UPDATE infringement set intSettlementTries  = 1, strStatus = 'Source Failed Payment', strSourceResponse = @sourceResponse WHERE InfringementID = {row.InfringementID}";
                cmd.CommandText = query;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@sourceResponse", sourceResponse);
                cmd.ExecuteNonQuery();
                // Unlike the other transaction updates in this class, this one sets no dtLastEdit.
                query = $"UPDATE transaction set strStatus = 'Source Failed Payment' WHERE TransactionID = {row.TransactionId}";
            }
            cmd.CommandText = query;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@sourceResponse", sourceResponse);
            cmd.ExecuteNonQuery();
        }
        return true;
    }
    /// <summary>
    /// The source's error body; one that is empty or not JSON gives the HTTP status code, with the body as the message.
    /// </summary>
    private static ErrorResponse ReadError(HttpResponseMessage response, string body)
    {
        try
        {
            // A body that parses as JSON but lacks the fields still returns an object. For
            // example, '{}' gives statusCode 0 and a null message, with no fallback to the HTTP
            // code.
            ErrorResponse error = JsonConvert.DeserializeObject<ErrorResponse>(body);
            if (error != null)
            {
                return error;
            }
        }
        catch (JsonException)
        {
        }
        // Reached for an empty body, for the literal 'null', or when parsing threw. For example, a
        // 502 reply carrying an HTML page yields statusCode 502 with the page as the message.
        return new ErrorResponse() { statusCode = (int)response.StatusCode, message = body };
    }
}
