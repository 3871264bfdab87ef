// Stand-in for the runtime helpers of Script#'s own script that the compiled code calls.
String.format = function (format, ...args) {
    return format.replace(/\{(\d+)\}/g, (match, n) => (args[n] == null ? '' : String(args[n])));
};

Date.prototype.format = function (format) {
    const hours = this.getHours(), pad = n => String(n).padStart(2, '0');
    const parts = {
        MMMM: this.toLocaleString('en-US', { month: 'long' }), d: this.getDate(), yyyy: this.getFullYear(),
        hh: pad(hours % 12 || 12), mm: pad(this.getMinutes()), tt: hours < 12 ? 'AM' : 'PM'
    };
    return format.replace(/MMMM|yyyy|hh|mm|tt|d/g, token => parts[token]);
};
