// Stand-in for Facebook's JavaScript SDK: a visitor who is not logged in and closes every dialog.
window.FB = {
    getLoginStatus: callback => setTimeout(() => callback({ status: 'unknown', authResponse: null })),
    login: callback => setTimeout(() => callback({ status: 'unknown', authResponse: null })),
    ui: (params, callback) => setTimeout(() => callback(undefined))
};
