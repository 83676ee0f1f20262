/*
 * Builds a workshop work-in-progress spreadsheet on a daily schedule (offset 20 * 3600 seconds)
 * and emails it. The constructor does all the work: it stamps the time, then reads detail and
 * summary rows through 获取车间生产在制明细. It turns those rows into an xlsx attachment with GenXlsx, reads
 * sender and SMTP settings from Variables, and sends one message to every contact returned by
 * EmailContact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One.MesReport.Push;
using Apewer.Source;

namespace One.MesReport.Cron.Push
{
    /// <summary>
    /// 车间生产在制明细推送【晶旭白班使用】
    /// </summary>
    [Apewer.Cron(Apewer.CronCycle.Daily, 20 * 3600)]
    class 车间生产在制明细推送_白班
    {
        public 车间生产在制明细推送_白班()
        {
            // Same as the night job but with no profile check, so every profile sends this mail at
            // the scheduled time.
            var time = DateTime.Now.Lucid(true, true, false, true);
            // The query object stays open across GenXlsx and EmailContact, which both run on it,
            // and is disposed only after the send finishes.
            using (var query = new 获取车间生产在制明细())
            {
                var Pdata = query.获取车间生产在制数据();
                // Only the detail count decides whether to send; the summary count is just logged.
                if (Pdata.车间在制明细.Count() > 0)
                {
                    Apewer.Logger.Write(this, $"获取车间生产在制明细数据{Pdata.车间在制明细.Count()}条,获取车间生产在制汇总数据{Pdata.车间在制汇总.Count()}条，开始进行数据推送");
                    var attachment = query.GenXlsx(Pdata);
                    Apewer.Logger.Write(this, $"车间生产在制数据整理EXCEL完成");

                    string from = Variables.Get("email-push-sender-address");
                    string nick = Variables.Get("email-push-sender-nick");
                    string password = Variables.Get("email-push-sender-password");
                    string smtp = Variables.Get("email-push-smtp-address");
                    string port = Variables.Get("email-push-smtp-port");
                    // The recipient list is read after the spreadsheet is built; an empty list
                    // still goes to Send.
                    List<获取车间生产在制明细.email_contact> Contact = query.EmailContact();
                    // The subject carries the time taken before the query, so it shows when the
                    // run started.
                    string subject = $"【报表推送】【{time}】车间生产在制数据";
                    string body = "请查收。";
                    string attachmentName = "车间生产在制数据.xlsx";
                    One.Foundation.Email.Attachment[] data = new One.Foundation.Email.Attachment[] { new One.Foundation.Email.Attachment(attachmentName, attachment) };
                    // Each contact's address and nick become one recipient, in the order
                    // EmailContact returns them.
                    One.Foundation.Email.Contact[] To = Contact.Map(x => new Foundation.Email.Contact(x.address, x.nick)).ToArray();

                    try
                    {
                        var From =new One.Foundation.Email.Contact(from,nick);
                        // A blank port leaves the address as is; port 25, for example, gives smtp
                        // + ":25".
                        One.Foundation.Email.Smtp Email = new One.Foundation.Email.Smtp(string.IsNullOrEmpty(port) ? smtp : smtp + ":" + port, from, password);
                        Email.Send(From, To, subject, body, data);
                        // Success is logged only if Send returns without throwing.
                        Apewer.Logger.Write("Email", this, "邮箱数据推送成功,推送人员" + string.Join(",", Contact.Select(x => x.nick)), "Subject = " + subject);

                    }
                    catch (Exception ex)
                    {
                        // Unlike the night job, the failure log leaves out the recipient names.
                        Apewer.Logger.Write("Email", "Error", ex.GetType().Name, ex.Message, "Subject = " + subject);
                    }
                }
                else
                {
                    Apewer.Logger.Write(this, "获取车间生产在制数据0条，不进行邮箱数据推送");
                }
            }
                
        }
    }
}
