// Shared list script of the back office: loads rows from a page's handler
// (act=getList&pageNumber&pageSize&sortName&sortOrder&<filters> -> {"total":N,"rows":[...]} or a bare array for trees, {statusCode, info} on failure)
// and offers the row actions the handler has (edit link, del, delRange, inline edit through act=edit).
var List = (function () {
    var o, page = 1;
    function $(id) { return document.getElementById(id); }
    function esc(v) { return v == null ? '' : String(v).replace(/[&<>"]/g, function (c) { return { '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' }[c]; }); }
    function query(params) {
        return Object.keys(params).map(function (k) { return encodeURIComponent(k) + '=' + encodeURIComponent(params[k]); }).join('&');
    }
    function request(method, params, done) {
        var x = new XMLHttpRequest(), q = query(params);
        x.open(method, method == 'GET' ? o.url + '?' + q : o.url);
        x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        x.onload = function () { var d = null; try { d = JSON.parse(x.responseText); } catch (e) { } done(d); };
        x.send(method == 'GET' ? null : q);
    }
    function action(params) {
        request('POST', params, function (d) { alert(d ? d.info : '操作失败'); load(); });
    }
    function load(p) {
        if (p) page = p;
        var params = { act: 'getList', pageNumber: page, pageSize: o.pageSize, sortName: o.sortName, sortOrder: o.sortOrder };
        for (var k in o.filters) { params[k] = $(o.filters[k]) ? $(o.filters[k]).value : ''; }
        request('GET', params, render);
    }
    function render(d) {
        if (d && d.statusCode) { alert(d.info); d = null; }   // a failed getList answers the handler's {statusCode, info}
        var rows = d == null ? [] : (d.rows || d), total = d == null ? 0 : (d.total != null ? d.total : rows.length);
        if (o.parse) rows = o.parse(rows);   // optional: reorder/extend rows (tree lists)
        var h = '<thead><tr>' + (o.delRange ? '<th><input type="checkbox" onclick="List.checkAll(this)"></th>' : '');
        o.columns.forEach(function (c) {
            h += '<th' + (c.sortable ? ' style="cursor:pointer" onclick="List.sort(\'' + c.field + '\')"' : '') + '>' + c.title + '</th>';
        });
        h += (o.edit || o.del || o.actions ? '<th>操作</th>' : '') + '</tr></thead><tbody>';
        rows.forEach(function (r) {
            h += '<tr>' + (o.delRange ? '<td><input type="checkbox" name="listId" value="' + r.id + '"></td>' : '');
            o.columns.forEach(function (c) {
                var v = c.formatter ? c.formatter(r[c.field], r) : esc(r[c.field]);
                if (c.editable) v = '<input value="' + esc(r[c.field]) + '" onchange="List.edit(' + r.id + ',\'' + c.field + '\',this.value)">';
                h += '<td>' + v + '</td>';
            });
            if (o.edit || o.del || o.actions) {
                h += '<td>' + (o.edit ? '<a href="' + o.edit + '?editId=' + r.id + '">编辑</a> ' : '') +
                    (o.del ? '<a href="javascript:List.del(' + r.id + ')">删除</a> ' : '') + (o.actions ? o.actions(r) : '') + '</td>';
            }
            h += '</tr>';
        });
        $(o.table).innerHTML = h + '</tbody>';
        var pages = Math.max(1, Math.ceil(total / o.pageSize));
        $(o.table + 'Pager').innerHTML = '共 ' + total + ' 条，第 ' + page + '/' + pages + ' 页 ' +
            (page > 1 ? '<a href="javascript:List.load(' + (page - 1) + ')">上一页</a> ' : '') +
            (page < pages ? '<a href="javascript:List.load(' + (page + 1) + ')">下一页</a>' : '') +
            (o.delRange ? ' <a href="javascript:List.delRange()">批量删除</a>' : '');
    }
    return {
        init: function (options) {
            o = options;
            o.pageSize = o.pageSize || 10; o.sortName = o.sortName || 'id'; o.sortOrder = o.sortOrder || 'desc'; o.filters = o.filters || {};
            var t = $(o.table), pager = document.createElement('div');
            pager.id = o.table + 'Pager';
            t.parentNode.insertBefore(pager, t.nextSibling);
            load(1);
        },
        load: load,
        request: request,
        action: action,
        sort: function (f) { o.sortOrder = o.sortName == f && o.sortOrder == 'asc' ? 'desc' : 'asc'; o.sortName = f; load(); },
        checkAll: function (box) { document.getElementsByName('listId').forEach(function (c) { c.checked = box.checked; }); },
        del: function (id) { if (confirm('确定删除吗？')) action({ act: 'del', id: id }); },
        delRange: function () {
            var ids = []; document.getElementsByName('listId').forEach(function (c) { if (c.checked) ids.push(c.value); });
            if (ids.length && confirm('确定删除选中的 ' + ids.length + ' 条吗？')) action({ act: 'delRange', data: ids.join(',') });
        },
        edit: function (id, field, value) { var p = { act: 'edit', id: id }; p[field] = value; action(p); }
    };
})();
