// Stand-in for the site's backend: serves the site page and answers the data, geo, session and ping calls.
// Settings: PORT (8080; 0 takes a free one), GLADHEARTS_DATA (the JSON file that keeps the data),
// GLADHEARTS_ADMINS (user ids, comma separated, that may edit and remove every heart).
const fs = require('fs');
const http = require('http');
const path = require('path');

const root = path.join(__dirname, '..');
const dataFile = process.env.GLADHEARTS_DATA || path.join(root, 'data.json');
const admins = (process.env.GLADHEARTS_ADMINS || '').split(',');
const geo = require('./geo.json');
const db = fs.existsSync(dataFile) ? JSON.parse(fs.readFileSync(dataFile, 'utf8')) : {};
const types = { '.html': 'text/html', '.js': 'text/javascript', '.css': 'text/css', '.png': 'image/png', '.gif': 'image/gif' };

function data(form) {
    const partition = db[form.get('partition')] = db[form.get('partition')] || { stamp: 0, rows: {} };
    const row = form.get('row');
    switch (form.get('op')) {
        case 'get':
            return { stamp: partition.stamp, data: row ? partition.rows[row] || {} : Object.assign({}, ...Object.values(partition.rows)) };
        case 'store':
            partition.rows[row] = JSON.parse(form.get('data'));
            break;
        case 'remove':
            delete partition.rows[row];
            break;
    }
    if (form.get('op') !== 'stamp') {
        partition.stamp++;
        fs.writeFileSync(dataFile, JSON.stringify(db));
    }
    return { stamp: partition.stamp };
}

function file(res, name) {
    fs.readFile(name, (err, body) => {
        res.writeHead(err ? 404 : 200, { 'Content-Type': types[path.extname(name)] || 'application/octet-stream' });
        res.end(err ? 'not found' : body);
    });
}

const server = http.createServer((req, res) => {
    const url = new URL(req.url, 'http://localhost');
    const answer = value => {
        res.writeHead(200, { 'Content-Type': 'application/json' });
        res.end(JSON.stringify(value));
    };
    if (url.pathname === '/data') {
        let body = '';
        req.on('data', chunk => body += chunk);
        req.on('end', () => answer(data(new URLSearchParams(body))));
    } else if (url.pathname === '/geo') {
        const ip = req.socket.remoteAddress.replace(/^::ffff:/, '');
        answer(geo[ip] || { ip });
    } else if (url.pathname === '/session') {
        answer({ admin: admins.includes(url.searchParams.get('uid')) });
    } else if (url.pathname === '/ping') {
        console.log('ping ' + url.searchParams.get('name'));
        answer({});
    } else if (url.pathname === '/' || url.pathname === '/files/pnx/App/gladheart.php') {
        file(res, path.join(root, 'www/index.html'));
    } else if (/^\/(node_modules\/|stubs\/.*\.js$)/.test(url.pathname)) {
        file(res, path.join(root, url.pathname));
    } else {
        file(res, path.join(root, 'www', url.pathname));
    }
});

server.listen(process.env.PORT === undefined ? 8080 : +process.env.PORT, '127.0.0.1', () => {
    console.log('GladHearts at http://127.0.0.1:' + server.address().port + '/');
});
