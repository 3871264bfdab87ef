const test = require('node:test');
const assert = require('node:assert');
const { start, heart } = require('./start');

let app;
test.afterEach(() => app.close());

async function open(hearts, options, query = '') {
    app = await start(hearts, options);
    await app.page.goto(app.url + query);
    await app.page.locator('#Hearts .Heart').first().waitFor();
    return app.page;
}

// For what must not happen: gives a save that should not start the time to reach the backend
const settled = () => app.page.waitForTimeout(500);

async function ask(page, text) {
    await page.click('a.wsite-button');
    if (text) await page.frameLocator('#HeartAsker iframe').locator('body').pressSequentially(text);
}

test('hearts load newest first, two a row, with their markup but no script', async () => {
    await open([heart('a', 'old', 1000), heart('b', 'newest', 3000), heart('c', '<b>middle</b><script>ran = 1</script>', 2000)]);
    assert.deepStrictEqual(await app.texts(), ['newest', 'middle', 'old']);
    assert.strictEqual(await app.page.locator('#Hearts > br').count(), 1);
    assert.deepStrictEqual(await app.page.evaluate(() => [$('#Hearts b').length, window.ran]), [1, undefined]);
});

test('adding a heart saves it with the user and place, shows it first; empty text saves nothing', async () => {
    const page = await open([heart('a', 'old', 1000)]);
    await ask(page);
    await page.frameLocator('#HeartAsker iframe').locator('body').waitFor();
    await page.click('#HeartAskerDone');
    await settled();
    assert.strictEqual(app.stored().stamp, 1);
    await ask(page, 'so glad');
    await page.locator('#AskerOutline', { hasText: 'so glad' }).waitFor();
    await page.click('#HeartAskerDone');
    await page.locator('#Hearts .HeartText', { hasText: 'so glad' }).waitFor();
    assert.deepStrictEqual(await app.texts(), ['so glad', 'old']);
    const saved = Object.values(app.stored().rows).map(r => Object.values(r)[0]).find(h => h.text === '<p>so glad</p>');
    assert.strictEqual(saved.uid, 'me');
    assert.strictEqual(saved.city, 'Portland');
});

test('choosing another heart image gives the preview and text box its metrics', async () => {
    const page = await open([heart('a', 'old', 1000)]);
    await ask(page);
    await page.click('img[src$="PinkSkyHeart.png"]');
    assert.strictEqual(await page.getAttribute('#HeartAsker img.HeartImg', 'src'), '/files/belrinia/img/PinkSkyHeart.png');
    assert.deepStrictEqual(await page.$eval('#AskerOutline', e => [e.style.width, e.style.height]), ['450px', '119px']);
    assert.strictEqual(await page.$eval('#HeartAskerText', e => e.style.width), '446px');
});

test('cancel saves nothing', async () => {
    const page = await open([heart('a', 'old', 1000)]);
    await ask(page, 'never mind');
    await page.locator('#AskerOutline', { hasText: 'never mind' }).waitFor();
    await page.click('#HeartAskerCancel');
    assert.strictEqual(await page.locator('#HeartAsker').count(), 0);
    await settled();
    assert.strictEqual(app.stored().stamp, 1);
});

test('edit shows on own hearts only, or on all for an admin, and saves a change only', async () => {
    let page = await open([heart('mine', '<p>mine</p>', 2000, { uid: 'me' }), heart('theirs', 'theirs', 1000)]);
    await page.hover('.Heart:has-text("theirs") .HeartText');
    assert.strictEqual(await page.locator('.Heart.ShowX').count(), 0);
    await page.hover('.Heart:has-text("mine") .HeartText');
    await page.click('.Heart.ShowX .EditHeartBtn');
    assert.strictEqual(await page.innerText('#HeartAskerDone'), 'done');
    await page.frameLocator('#HeartAsker iframe').locator('body', { hasText: 'mine' }).waitFor();
    await page.click('#HeartAskerDone');
    await settled();
    assert.strictEqual(app.stored().stamp, 1);
    await page.hover('.Heart:has-text("mine") .HeartText');
    await page.click('.Heart.ShowX .EditHeartBtn');
    await page.frameLocator('#HeartAsker iframe').locator('body', { hasText: 'mine' }).press('Control+End');
    await page.keyboard.type(' changed');
    await page.click('#HeartAskerDone');
    await page.locator('.HeartText', { hasText: 'mine changed' }).waitFor();
    await app.close();
    page = await open([heart('theirs', 'theirs', 1000)], { admins: 'me' });
    await page.hover('.Heart:has-text("theirs") .HeartText');
    await page.locator('.Heart.ShowX .EditHeartBtn').waitFor();
});

test('remove asks first: cancel keeps the heart, ok removes it', async () => {
    const page = await open([heart('mine', 'mine', 2000, { uid: 'me' }), heart('theirs', 'theirs', 1000)]);
    await page.hover('.Heart:has-text("mine") .HeartText');
    await page.click('.Heart.ShowX .RemHeartBtn');
    await page.locator('.PnxPop', { hasText: 'Remove for sure?' }).waitFor();
    await page.click('.PnxPop .NsbPopCancel');
    await settled();
    assert.ok(app.stored().rows.mine);
    await page.hover('.Heart:has-text("mine") .HeartText');
    await page.click('.Heart.ShowX .RemHeartBtn');
    await page.click('.PnxPop .NsbPopOk');
    await page.locator('.HeartText', { hasText: 'mine' }).waitFor({ state: 'detached' });
    assert.deepStrictEqual(await app.texts(), ['theirs']);
    assert.strictEqual(app.stored().rows.mine, undefined);
});

const long = Array.from({ length: 30 }, (_, n) => '<p>line ' + n + '</p>').join('');

test('"more..." opens the whole text in a popup with a share button', async () => {
    const page = await open([heart('long', long, 2000), heart('short', 'short', 1000)]);
    assert.strictEqual(await page.locator('.MoreHeartBtn').count(), 1);
    const box = await page.locator('.MoreHeartBtn').boundingBox(); // line-height 0: the text shows, the box has no height
    await page.mouse.click(box.x + box.width / 2, box.y);
    await page.locator('.MoreHeartInfo .NsbPopMsg', { hasText: 'line 29' }).waitFor();
    assert.strictEqual(await page.locator('.MoreHeartInfo .FBHeartShareBtn a').count(), 1);
});

test('a popid link opens that heart\'s popup and puts it first', async () => {
    await open([heart('a', 'old', 1000), heart('b', 'newer', 2000)], {}, 'files/pnx/App/gladheart.php?popid=a');
    await app.page.locator('.MoreHeartInfo .NsbPopMsg', { hasText: 'old' }).waitFor();
    assert.strictEqual((await app.texts())[0], 'old');
});

test('share opens Facebook\'s sharer for the heart\'s popid link', async () => {
    const page = await open([heart('a', 'old', 1000)]);
    const request = app.context.waitForEvent('request', r => r.url().startsWith('https://www.facebook.com/sharer'));
    await page.click('.FBHeartShareBtn a');
    const u = new URL((await request).url()).searchParams.get('u');
    assert.strictEqual(u, app.url + 'files/pnx/App/gladheart.php?popid=a');
});

test('another visitor\'s change shows within seconds', async () => {
    const page = await open([heart('a', 'old', 1000)]);
    const data = { a2: heart('a2', 'from elsewhere', 2000) };
    await fetch(app.url + 'data', { method: 'POST', body: new URLSearchParams({ op: 'store', partition: 'GladHearts', row: 'a2', data: JSON.stringify(data) }) });
    await page.locator('.HeartText', { hasText: 'from elsewhere' }).waitFor({ timeout: 10000 });
});

test('a heart with a place has "date - city region, country" as its title, one without has none', async () => {
    const page = await open([heart('a', 'placed', 2000, { city: 'Portland', region_name: 'Oregon', country_code: 'US' }), heart('b', 'nowhere', 1000)]);
    assert.match(await page.getAttribute('.Heart:has-text("placed")', 'title'), /^\w+ \d+ 1970 \d\d:\d\d [AP]M - Portland Oregon, US$/);
    assert.strictEqual(await page.getAttribute('.Heart:has-text("nowhere")', 'title'), null);
});

test('public calls: ShareToWall, FbLikeBtn, SafeReload', async () => {
    const page = await open([heart('a', 'old', 1000)]);
    const feed = await page.evaluate(() => new Promise(resolve => {
        FB.ui = params => resolve(params);
        GladHearts.MyFacebook.ShareToWall({ id: 'a', url: '/files/pnx/img/heart2.png', text: 'old' });
    }));
    assert.strictEqual(feed.method, 'feed');
    assert.strictEqual(feed.link, app.url + '?popid=a');
    assert.strictEqual(feed.picture, app.url + 'files/pnx/img/heart2.png');
    assert.match(await page.evaluate(() => GladHearts.MyFacebook.FbLikeBtn('a')), /data-href='[^']*gladheart\.php\?popid=a'/);
    await page.evaluate(() => GladHearts.GladHeartsMain.SafeReload());
    await page.waitForURL(/\?u=/);
    await page.locator('#Hearts .Heart').first().waitFor();
});
