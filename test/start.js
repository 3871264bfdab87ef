// Starts the backend stand-in on a free 127.0.0.1 port with a fresh data file holding the given hearts,
// and a headless Chromium whose requests to any other host are aborted.
const fs = require('fs');
const os = require('os');
const path = require('path');
const { spawn } = require('child_process');
const { chromium } = require('playwright-core');

exports.heart = (id, text, utc_modified, more) => ({ id, text, utc_modified, uid: 'someone', ...more });

exports.start = async (hearts = [], { user = 'me', admins = '' } = {}) => {
    const dataFile = path.join(fs.mkdtempSync(path.join(os.tmpdir(), 'gladhearts-')), 'data.json');
    const rows = Object.fromEntries(hearts.map(h => [h.id, { [h.id]: h }]));
    fs.writeFileSync(dataFile, JSON.stringify({ GladHearts: { stamp: 1, rows } }));
    const server = spawn('node', [path.join(__dirname, '../stubs/server.js')],
        { env: { ...process.env, PORT: '0', GLADHEARTS_DATA: dataFile, GLADHEARTS_ADMINS: admins } });
    const url = await new Promise(resolve => server.stdout.on('data', d => /http:\S+/.test(d) && resolve(/http:\S+/.exec(d)[0])));
    const browser = await chromium.launch({ executablePath: '/usr/bin/chromium', args: ['--no-sandbox', '--disable-gpu',
        '--disable-background-networking', '--disable-component-update', '--disable-sync'] });
    const context = await browser.newContext();
    await context.route('**', route => new URL(route.request().url()).hostname === '127.0.0.1' ? route.continue() : route.abort());
    await context.addInitScript(id => localStorage.setItem('SudoNsb.BrowserUser', JSON.stringify({ id })), user);
    const page = await context.newPage();
    const stored = () => JSON.parse(fs.readFileSync(dataFile, 'utf8')).GladHearts;
    const close = async () => { await browser.close(); server.kill(); };
    return { url, page, context, stored, close, texts: () => page.locator('#Hearts .HeartText').allInnerTexts() };
};
