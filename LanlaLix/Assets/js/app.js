// The functions that the native side calls in the pages.
function toastMessage(message) { var t = document.getElementById('toast'); if (t) { t.textContent = message; } }
function updateGeoInfo() { fetch('getLocation').then(function (r) { return r.text(); }).then(function (text) { document.body.dataset.location = text; }); }
function finishUpload(hash, index) { document.body.dataset['upload' + index] = hash; }
function appendImage(name) { var img = document.createElement('img'); img.src = name; document.body.appendChild(img); }
function onExternalLogin(code, type) { location.href = 'login.html?code=' + encodeURIComponent(code) + '&type=' + type; }
function shareContent() { location.href = 'openShare?title=' + encodeURIComponent(document.title) + '&url=' + encodeURIComponent(location.href) + '&target=more'; }
function clickPublishBtn() { var b = document.getElementById('publish'); if (b) { b.click(); } }
function scrollToTop() { window.scrollTo(0, 0); }
