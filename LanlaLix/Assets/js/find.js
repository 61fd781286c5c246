document.body.classList.add('injected');
