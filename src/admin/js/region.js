// China province/city/district pickers of the back office (vanilla JS). Values are the Chinese names, as stored
// (e.g. 江苏省 / 南通市 / 崇川区).
//   Region.init({ prov: 'ddlProv', city: 'ddlCity', area: 'ddlArea',   // <select> ids; area (or city) may be left out
//                 first: '--全部--',                                     // text of the first option (value '')
//                 hidden: ['hfdProv', 'hfdCity', 'hfdArea'] })          // optional: start from and write back to these inputs
// List pages send the selects' values as filters ('' = any); edit pages keep the choice in the hidden fields.
// Data: npm package china-area-data (src/admin/js/package.json; `npm install --prefix src/admin/js`).
var Region = (function () {
    var data = null, waiting = [];
    function $(id) { return id ? document.getElementById(id) : null; }
    function load(done) {
        if (data) return done();
        waiting.push(done);
        if (waiting.length > 1) return;
        var x = new XMLHttpRequest();
        x.open('GET', '/admin/js/node_modules/china-area-data/data.json');
        x.onload = function () { try { data = JSON.parse(x.responseText); } catch (e) { data = {}; } waiting.forEach(function (f) { f(); }); };
        x.onerror = function () { data = {}; waiting.forEach(function (f) { f(); }); };
        x.send();
    }
    // fills <select> with the names under region <code>, then selects <value>
    function fill(select, code, first, value) {
        if (!select) return;
        var items = data[code] || {};
        select.innerHTML = '';
        select.add(new Option(first, ''));
        Object.keys(items).forEach(function (c) { select.add(new Option(items[c], items[c])); });
        select.value = value || '';
        if (select.value != (value || '')) { select.add(new Option(value, value)); select.value = value; }  // a name not in the data
    }
    function codeOf(parent, name) {
        var items = data[parent] || {};
        for (var c in items) if (items[c] == name) return c;
        return null;
    }
    return {
        init: function (o) {
            var s = [$(o.prov), $(o.city), $(o.area)], h = (o.hidden || []).map($), first = o.first || '--全部--';
            load(function () {
                var code = '86';
                for (var i = 0; i < 3; i++) {
                    fill(s[i], code, first, h[i] ? h[i].value : '');
                    code = s[i] && s[i].value ? codeOf(code, s[i].value) : null;
                }
                s.forEach(function (sel, i) {
                    if (!sel) return;
                    sel.onchange = function () {
                        for (var j = i; j < 3; j++) if (h[j]) h[j].value = j == i ? sel.value : '';
                        var code = '86';
                        for (var k = 0; k <= i; k++) code = s[k] && s[k].value ? codeOf(code, s[k].value) : null;
                        for (var k2 = i + 1; k2 < 3; k2++) { fill(s[k2], code, first, ''); code = null; }
                        if (o.change) o.change();
                    };
                });
            });
        }
    };
})();
