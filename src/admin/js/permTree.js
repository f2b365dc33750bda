// Permission tree of role_edit and dept_edit: renders the body of a handler's act=getPermission (top menus -> menus ->
// buttons) as nested checkboxes and keeps the hidden field the page posts filled with the checked items:
// [{"menuSn":"<top menu>","menuList":[{"menuSn":"<menu>","buttonIds":"10,20"}]}].
var PermTree = (function () {
    var box, hidden;
    function save() {
        var list = [];
        box.querySelectorAll('div[data-top]').forEach(function (g) {
            var menus = [];
            g.querySelectorAll('div[data-menu]').forEach(function (m) {
                var ids = [];
                m.querySelectorAll('input[data-button]:checked').forEach(function (b) { ids.push(b.value); });
                if (ids.length) menus.push({ menuSn: m.getAttribute('data-menu'), buttonIds: ids.join(',') });
            });
            if (menus.length) list.push({ menuSn: g.getAttribute('data-top'), menuList: menus });
        });
        hidden.value = JSON.stringify(list);
    }
    function sync() {   // a menu's box is checked when all its buttons are, half-checked when some are
        box.querySelectorAll('input[data-all]').forEach(function (c) {
            var all = c.parentNode.parentNode.querySelectorAll('input[data-button]'), on = 0;
            all.forEach(function (b) { if (b.checked) on++; });
            c.checked = all.length > 0 && on == all.length; c.indeterminate = on > 0 && on < all.length;
        });
        save();
    }
    function esc(v) { return String(v == null ? '' : v).replace(/[&<>"]/g, function (c) { return '&#' + c.charCodeAt(0) + ';'; }); }
    return {
        load: function (url, boxId, hiddenId) {
            box = document.getElementById(boxId); hidden = document.getElementById(hiddenId);
            hidden.value = '[]';
            var x = new XMLHttpRequest();
            x.open('GET', url);
            x.onload = function () {
                var d = JSON.parse(x.responseText), h = '';
                ((d.body && d.body.menuPList) || []).forEach(function (p) {
                    h += '<div data-top="' + esc(p.menuSn) + '"><label><input type="checkbox" data-all onclick="PermTree.all(this)"> ' +
                        esc(p.menuName) + '</label><div style="margin-left:2em">';
                    (p.menuList || []).forEach(function (m) {
                        h += '<div data-menu="' + esc(m.menuSn) + '"><label><input type="checkbox" data-all onclick="PermTree.all(this)"> ' +
                            esc(m.menuName) + '</label>：';
                        (m.menuButtonList || []).forEach(function (b) {
                            h += '<label><input type="checkbox" data-button value="' + b.buttonId + '"' + (b.checkFlag == 'checked' ? ' checked' : '') +
                                ' onclick="PermTree.sync()"> ' + esc(b.buttonName) + '</label> ';
                        });
                        h += '</div>';
                    });
                    h += '</div></div>';
                });
                box.innerHTML = h;
                sync();
            };
            x.send();
        },
        all: function (c) {
            c.parentNode.parentNode.querySelectorAll('input[data-button]').forEach(function (b) { b.checked = c.checked; });
            sync();
        },
        sync: sync
    };
})();
