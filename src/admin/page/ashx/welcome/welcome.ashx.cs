/*
 * Builds the dashboard's order statistics for a whole year, or for one month when a month is
 * given. It returns totals for order count, open orders, revenue and goods quantity, plus
 * per-month or per-day series for a chart. All SQL is assembled as text that matches insDateTime
 * by prefix with LIKE. Each series is one UNION ALL of single-row selects, one select per bucket,
 * and the reply is a ResultObj whose series fields are themselves JSON array strings.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Common.API;
using Common.Define;
using Common.Security;
using Newtonsoft.Json;
using System.Data.Entity;

namespace quaveria.admin.page.ashx.welcome
{
    /// <summary>
    /// welcome 的摘要说明
    /// </summary>
    public class welcome : BaseHandle
    {
        /// <summary>
        /// Reply shape: four totals plus four JSON array strings. xIndexStr holds the bucket
        /// labels, which pair element by element with the order, revenue and quantity series.
        /// </summary>
        public class ResultObj
        {
            public int alldingdanStr { get; set; }
            public int alltododingdanStr { get; set; }
            public decimal allshouruStr { get; set; }
            public decimal allxiaoliangStr { get; set; }
            public string dingdanStr { get; set; }
            public string shouruStr { get; set; }
            public string xiaoliangStr { get; set; }
            public string xIndexStr { get; set; }
        }
        public  override void AjaxProcess(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
              if (act == "getList")
                {
                    try
                    {
                        // A missing parameter converts to 0, and month 0 selects the whole-year
                        // view.
                        int thisYear = Convert.ToInt32(context.Request.Params["year"]);
                        int thisMonth = Convert.ToInt32(context.Request.Params["month"]);
                      
                        // Pads the month to two digits, so 3 becomes "03", to fit the "year-MM"
                        // prefix.
                        string monS = thisMonth.ToString().PadLeft(2, '0');
                        var dingdandata = "";
                        var todoShuju = "";
                        var shouruShuju = "";
                        var xiaoliangShuju = "";

                        var dingdandata1 = "";
                        var shouruShuju1 = "";
                        var xiaoliangShuju1 = "";

                        var xIndex = "";
                        var monthList = new List<int>();
                        #region 
                        if (thisMonth == 0)
                        {
                            dingdandata = "select isnull(COUNT (id),0) col from Order_Order where insDateTime like '" + thisYear + "%' ";

                            // Counts an order as open when its orderState is below the 已取货 value.
                            todoShuju = "select isnull(COUNT (id),0) col from Order_Order where orderState <" + (int)OrderStateEnum.Type.已取货 + " and insDateTime like '" + thisYear + "%' ";
                            shouruShuju = "select isnull(sum (totalPrice),0) col from Order_Order where insDateTime like '" + thisYear + "%' ";
                            // Goods quantity sums goodsNum over the order items joined to their
                            // orders.
                            xiaoliangShuju = "select isnull(sum (goodsNum),0) col from Order_Order o inner join Order_OrderItem i on o.id=i.orderId where insDateTime like '" + thisYear + "%' ";
                           

                            // Year view: one bucket per month from 1 to 12, each with the prefix
                            // "year-MM".
                            for (int i = 1; i <=12; i++)
                            {
                                var mon = i.ToString().PadLeft(2, '0');

                                // Each select ends with " union ALL ". The trailing joiner is
                                // trimmed after the loop.
                                dingdandata1 += "select isnull(COUNT (id),0) col from Order_Order where insDateTime like '" + thisYear + "-" + mon + "%' union ALL ";
                                shouruShuju1 += "select isnull(sum (totalPrice),0) col from Order_Order where insDateTime like '" + thisYear + "-" + mon + "%' union ALL ";
                                xiaoliangShuju1 += "select isnull(sum (goodsNum),0) col from Order_Order o inner join Order_OrderItem i on o.id=i.orderId where insDateTime like '" + thisYear + "-" + mon + "%' union ALL ";
                  
                                monthList.Add(i);
                               
                            }

                        }
                        else
                        {
                            dingdandata = "select isnull(COUNT (id),0) col from Order_Order where insDateTime like '" + thisYear + "-" + monS + "%' ";
              
                            todoShuju = "select isnull(COUNT (id),0) col from Order_Order where orderState <" + (int)OrderStateEnum.Type.已取货 + " and insDateTime like '" + thisYear + "-" + monS + "%' ";
                            shouruShuju = "select isnull(sum (totalPrice),0) col from Order_Order where insDateTime like '" + thisYear + "-" + monS + "%' ";
                            xiaoliangShuju = "select isnull(sum (goodsNum),0) col from Order_Order o inner join Order_OrderItem i on o.id=i.orderId where insDateTime like '" + thisYear + "-" + monS + "%' ";
                  
                            // Month view: one bucket per day. For example, 2024 and 2 give 29
                            // buckets. An out-of-range month or year makes DaysInMonth throw,
                            // which the catch below handles.
                            var daysofmonth = DateTime.DaysInMonth(thisYear, thisMonth);
                            for (int i = 1; i <= daysofmonth; i++)
                            {
                                var day = i.ToString().PadLeft(2, '0');
                                dingdandata1 += "select isnull(COUNT (id),0) col from Order_Order where insDateTime like '" + thisYear + "-" + monS + "-" + day + "%' union ALL ";
                              
                                shouruShuju1 += "select isnull(sum (totalPrice),0) col from Order_Order where insDateTime like '" + thisYear + "-" + monS + "-" + day + "%' union ALL ";
                                xiaoliangShuju1 += "select isnull(sum (goodsNum),0) col from Order_Order o inner join Order_OrderItem i on o.id=i.orderId where insDateTime like '" + thisYear + "-" + monS + "-" + day + "%' union ALL ";
                               
                                monthList.Add(i);
                            }
                        }
                        // Drops the last 10 characters, the final "union ALL ", so the text ends
                        // with a complete select.
                        dingdandata1= dingdandata1.Substring(0, dingdandata1.Length - 10);
           
                        shouruShuju1 = shouruShuju1.Substring(0, shouruShuju1.Length - 10);
                        xiaoliangShuju1 = xiaoliangShuju1.Substring(0, xiaoliangShuju1.Length - 10);
                   
                        // Each query returns one row per bucket, and isnull turns an empty bucket
                        // into 0, so each list is expected to line up with monthList.
                        var thisyeardingdanList = db.Database.SqlQuery<int>(dingdandata1).ToList();
                        var allshouruList1 = db.Database.SqlQuery<decimal>(shouruShuju1).ToList();
                        var xiaoliangList = db.Database.SqlQuery<decimal>(xiaoliangShuju1).ToList();


                        // The labels are month numbers in the year view and day numbers in the
                        // month view.
                        xIndex = JsonConvert.SerializeObject(monthList.ToList());
                        var thisyeardingdan1 = JsonConvert.SerializeObject(thisyeardingdanList.ToList());
                        var allshouru1 = JsonConvert.SerializeObject(allshouruList1.ToList());
                        var xiaoliang = JsonConvert.SerializeObject(xiaoliangList.ToList());
                        #endregion

                        var todayObj = new welcome.ResultObj();

                        // The four totals use the unsplit prefix queries; isnull makes each return
                        // 0 rather than no value.
                        todayObj.alldingdanStr = db.Database.SqlQuery<int>(dingdandata).FirstOrDefault();
                        todayObj.alltododingdanStr = db.Database.SqlQuery<int>(todoShuju).FirstOrDefault();
                        todayObj.allshouruStr = db.Database.SqlQuery<decimal>(shouruShuju).FirstOrDefault();
                        todayObj.allxiaoliangStr = db.Database.SqlQuery<decimal>(xiaoliangShuju).FirstOrDefault();

                        todayObj.xIndexStr = xIndex;
                        todayObj.dingdanStr = thisyeardingdan1;
                        todayObj.shouruStr = allshouru1;
                        todayObj.xiaoliangStr = xiaoliang;

                        // The series fields are already JSON text, so they appear as strings
                        // inside this object.
                        var result = JsonConvert.SerializeObject(todayObj);
                        context.Response.Write(result);
                    }
                    catch (Exception e)
                    {
                        LogHelper.ErrorLog(this.GetType(), e);
                        // Any failure, such as a bad year or month, is logged and answered with
                        // the server-error ResultData.
                        context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                    }
                }
                
               
          
            }

            /// <summary>
            /// Always false, so the handler instance is not marked for reuse between requests.
            /// </summary>
            public bool IsReusable
            {
                get
                {
                    return false;
                }
            }
        }
    }
