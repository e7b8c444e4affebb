// The page script: functions the components call through IJSRuntime.

// Collapses the job list: every item when hideAll is set, else all but the last when showLast
// is set, which is then opened.
function EnsureCollapseItems(hideAll, showLast) {
    const items = Array.from(document.querySelectorAll('.jobs .accordion-collapse'));
    items.forEach((item, index) => {
        const open = !hideAll && showLast && index === items.length - 1;
        bootstrap.Collapse.getOrCreateInstance(item, { toggle: false })[open ? 'show' : 'hide']();
    });
}

function EnsurePasswordFocus() {
    document.querySelector('.userpass input, input[type=password]')?.focus();
}

function EnsureUsernameFocus() {
    document.querySelector('.username input, input[type=text]')?.focus();
}

// The sign-in by QR code: one MQTT connection for the session on show.
let mqtt = null;

// Drops the connection and hides the code.
function UnloadMqtt() {
    if (mqtt) {
        clearTimeout(mqtt.refresh);
        try { mqtt.client.disconnect(); } catch (e) { }
        mqtt = null;
    }
    document.querySelectorAll('.loginqr').forEach(x => x.classList.add('none'));
}

// Shows the session's QR code and listens on its topic; calling it again for the same session
// changes nothing. Messages go to MessageFromMqtt; when the session is five minutes old,
// RefreshMqtt asks for a new one. The broker is "host:port", "host" or a ws(s) URL.
function EnsureMqtt(broker, assemblyName, session, createdUnixMs) {
    if (mqtt && mqtt.topic === session.topic) {
        return;
    }
    UnloadMqtt();
    document.querySelectorAll('.qrcode').forEach(x => {
        const qr = qrcode(0, 'M');
        qr.addData(session.qrCodeLink);
        qr.make();
        x.innerHTML = qr.createSvgTag(4, 0);
    });
    document.querySelectorAll('.loginqr').forEach(x => x.classList.remove('none'));

    const url = /^wss?:\/\//.test(broker) ? broker : 'ws://' + (broker.includes(':') ? broker : broker + ':9001') + '/mqtt';
    const client = new Paho.Client(url, 'talvetor-' + session.id + '-' + Math.random().toString(16).slice(2));
    const state = mqtt = { topic: session.topic, client: client, refresh: null };
    client.onMessageArrived = m => DotNet.invokeMethodAsync(assemblyName, 'MessageFromMqtt', { topic: m.destinationName, payloadString: m.payloadString });
    client.connect({
        useSSL: url.startsWith('wss://'),
        onSuccess: () => client.subscribe(session.topic),
        onFailure: () => { }
    });
    const left = Math.max(0, createdUnixMs + 5 * 60 * 1000 - Date.now());
    state.refresh = setTimeout(() => {
        if (mqtt === state) {
            DotNet.invokeMethodAsync(assemblyName, 'RefreshMqtt');
        }
    }, left);
}
