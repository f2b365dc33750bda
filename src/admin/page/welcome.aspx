<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.welcome" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>首页</title>
    <style>td, th { padding: 2px 8px; text-align: right; }</style>
</head>
<body>
    <form id="form1" runat="server">
        年 <select id="year"></select>
        月 <select id="month"><option value="0">全年</option></select>
        <button onclick="load(); return false;">查询</button>
        <p>订单数 <b id="alldingdan"></b>　未完成订单 <b id="alltododingdan"></b>　收入 <b id="allshouru"></b>　销量 <b id="allxiaoliang"></b></p>
        <table id="series" border="1"></table>
    </form>
    <script>
        var y = new Date().getFullYear(), i;
        for (i = y; i > y - 5; i--) document.getElementById('year').options.add(new Option(i, i));
        for (i = 1; i <= 12; i++) document.getElementById('month').options.add(new Option(i + '月', i));
        function load() {
            var x = new XMLHttpRequest();
            x.open('GET', '/admin/page/ashx/welcome/welcome.ashx?act=getList&year=' + document.getElementById('year').value +
                '&month=' + document.getElementById('month').value);
            x.onload = function () {
                var d = JSON.parse(x.responseText);
                ['alldingdan', 'alltododingdan', 'allshouru', 'allxiaoliang'].forEach(function (k) {
                    document.getElementById(k).innerHTML = d[k + 'Str'];
                });
                var xs = JSON.parse(d.xIndexStr), dd = JSON.parse(d.dingdanStr), sr = JSON.parse(d.shouruStr), xl = JSON.parse(d.xiaoliangStr);
                var h = '<tr><th>' + (document.getElementById('month').value == '0' ? '月' : '日') + '</th><th>订单数</th><th>收入</th><th>销量</th></tr>';
                xs.forEach(function (v, n) { h += '<tr><td>' + v + '</td><td>' + dd[n] + '</td><td>' + sr[n] + '</td><td>' + xl[n] + '</td></tr>'; });
                document.getElementById('series').innerHTML = h;
            };
            x.send();
        }
        load();
    </script>
</body>
</html>
