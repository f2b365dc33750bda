// Picture/video pickers of the back-office edit pages (vanilla JS).
//   Upload.bind(hiddenId, dic, options)
// puts a file input and a preview after the hidden field <hiddenId> (an asp:HiddenField); each chosen file is posted
// to /admin/page/ashx/common/upload.ashx (act, dic, file) and the returned file name ("id") goes into the hidden field.
// options: multi: true  -> several files, names joined with '|' (each one can be removed with ×); otherwise one file
//          act: 'uploadVideo' | 'uploadFile' (default 'upload' = picture)
//          label: id of an element that shows the file name (e.g. lblVideo)
// Files are shown from /upload/<dic>/<name>.
var Upload = (function () {
    var url = '/admin/page/ashx/common/upload.ashx', opts = {};
    function $(id) { return document.getElementById(id); }
    function names(h) { return h.value ? h.value.split('|') : []; }
    function show(id) {
        var h = $(id), o = opts[id], box = $(id + 'View');
        box.innerHTML = '';
        names(h).forEach(function (n, i) {
            var src = '/upload/' + o.dic + '/' + n, item = document.createElement('span'), x = document.createElement('a');
            var view = document.createElement(o.act == 'upload' ? 'img' : 'a');
            if (o.act == 'upload') { view.src = src; view.style.height = '60px'; } else { view.href = src; view.target = '_blank'; view.textContent = n; }
            item.style.margin = '0 6px 0 0';
            x.href = 'javascript:void(0)'; x.textContent = '×'; x.title = '移除';
            x.onclick = function () { var a = names(h); a.splice(i, 1); h.value = a.join('|'); show(id); };
            item.appendChild(view); item.appendChild(x); box.appendChild(item);
        });
        if (o.label) $(o.label).textContent = h.value;
    }
    function send(id, file) {
        var o = opts[id], x = new XMLHttpRequest(), f = new FormData();
        f.append('act', o.act); f.append('dic', o.dic); f.append('file', file);
        x.open('POST', url);
        x.onload = function () {
            var d = null; try { d = JSON.parse(x.responseText); } catch (e) { }
            if (!d || d.result != 'success') { alert('上传失败：' + file.name); return; }
            var h = $(id);
            h.value = o.multi ? names(h).concat([d.id]).join('|') : d.id;
            show(id);
        };
        x.send(f);
    }
    return {
        bind: function (id, dic, options) {
            var o = options || {}, h = $(id), input = document.createElement('input'), box = document.createElement('div');
            o.dic = dic; o.act = o.act || 'upload'; opts[id] = o;
            input.type = 'file'; input.multiple = !!o.multi;
            if (o.act == 'upload') input.accept = 'image/*';
            if (o.act == 'uploadVideo') input.accept = 'video/*';
            input.onchange = function () { for (var i = 0; i < input.files.length; i++) send(id, input.files[i]); input.value = ''; };
            box.id = id + 'View';
            h.parentNode.insertBefore(box, h.nextSibling);
            h.parentNode.insertBefore(input, box);
            show(id);
        }
    };
})();
