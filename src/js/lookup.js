// Type-ahead look-ups: typing in a box lists matches from LookUp.ashx; picking one fills the box and its
// id box (the box's id + '_hidden', or the id given); "No Record Found" goes there when nothing matches.
function lookUp(box, kind, e, extra, hiddenId) {
    var hidden = document.getElementById(hiddenId || box.id + '_hidden');
    var list = document.getElementById(box.id + '_list');
    if (!list) {
        list = document.createElement('div');
        list.id = box.id + '_list';
        list.style.cssText = 'position:absolute;background:#fff;border:1px solid #999;z-index:10;display:none';
        box.parentNode.insertBefore(list, box.nextSibling);
    }
    if (box.value.length < 1) { list.style.display = 'none'; return; }
    var url = 'LookUp.ashx?kind=' + encodeURIComponent(kind) + '&q=' + encodeURIComponent(box.value) + '&extra=' + encodeURIComponent(extra || '');
    var xhr = new XMLHttpRequest();
    xhr.open('GET', url);
    xhr.onload = function () {
        var rows = xhr.responseText.split('\n').filter(function (r) { return r.length > 0; });
        list.innerHTML = '';
        if (rows.length == 0) { if (hidden) hidden.value = 'No Record Found'; list.style.display = 'none'; return; }
        rows.forEach(function (r) {
            var part = r.split('\t'), item = document.createElement('div');
            item.textContent = part[1];
            item.style.cursor = 'pointer';
            item.onclick = function () {
                box.value = part[1];
                if (hidden) hidden.value = part[0];
                list.style.display = 'none';
                if (box.onpicked) box.onpicked(part[0]);
            };
            list.appendChild(item);
        });
        list.style.display = '';
    };
    xhr.send();
}
function show_Detail(box, kind, e, extra) { lookUp(box, kind, e, extra); }
function showEmployee(box, kind, e) { lookUp(box, kind, e); }
function showDeliveryBy(box, kind, e) { lookUp(box, kind, e); }
function InsurerCompany(box, kind, e, extra) { lookUp(box, kind, e, extra); }
function show_Scheme(box, kind, e) { lookUp(box, kind, e); }
function show_Bank(box, kind, e) { lookUp(box, kind, e); }
function CallAjax(box, kind, e) { lookUp(box, kind, e, '', 'clientid'); }
