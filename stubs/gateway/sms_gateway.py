#!/usr/bin/env python3
"""Stand-in for the two SMS gateways the plug-ins reach, on 127.0.0.1 only:
- the OpenMAS gateway (007 through stubs/OpenMas): POST /openmas with the form fields
  numbers (comma-separated), text, corpId, account, password; answers "1" or an error code;
- the Emay SDK web service (008 through SmsAPIServer.SDKService): SOAP 1.1 document/literal at
  /sdk/SDKService with registEx, sendSMS and getBalance.
Codes are the plug-ins' own (errMsg in each PostMsgAPI.cs). Each accepted message is appended to
the record file as "gateway<TAB>number<TAB>text", one UTF-8 line per number (tab, CR, LF and
backslash in the text written as \\t \\r \\n \\\\), and lowers the balance by one.
sendSMS takes at most 200 numbers a call and refuses any number not starting with 0 or 1."""
import argparse, threading, urllib.parse, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

NS, SOAP = 'http://sdkhttp.eucp.b2m.cn/', 'http://schemas.xmlsoap.org/soap/envelope/'
ESC = str.maketrans({'\\': '\\\\', '\t': '\\t', '\r': '\\r', '\n': '\\n'})
p = argparse.ArgumentParser()
p.add_argument('--port', type=int, default=18080)
p.add_argument('--record', required=True)
p.add_argument('--serial', default='EMY-DORV-0001')
p.add_argument('--key', default='dorvitec')
p.add_argument('--serialpass', default='668866')
p.add_argument('--corp', default='dorvitec')
p.add_argument('--account', default='admin')
p.add_argument('--password', default='123456')
p.add_argument('--balance', type=int, default=10000)
a = p.parse_args()
lock = threading.Lock()
state = {'balance': a.balance}


def accept(gateway, numbers, text):
    """Records one line per number and lowers the balance; False when the balance is short."""
    with lock:
        if state['balance'] < len(numbers):
            return False
        state['balance'] -= len(numbers)
        with open(a.record, 'a', encoding='utf-8') as f:
            f.writelines('%s\t%s\t%s\n' % (gateway, n, text.translate(ESC)) for n in numbers)
        return True


def openmas(f):
    if (f.get('corpId'), f.get('account'), f.get('password')) != (a.corp, a.account, a.password):
        return -2  # 企业代码，帐号和密码验证失败
    numbers = [n for n in f.get('numbers', '').split(',') if n]
    if not numbers:
        return -3  # 手机号码为空
    if not f.get('text'):
        return -4  # 内容为空
    return 1 if accept('OpenMAS', numbers, f['text']) else -10  # 账号余额不足


def emay(method, args):
    if method not in ('registEx', 'sendSMS', 'getBalance'):
        raise ValueError('unknown method ' + method)
    if (args.get('softwareSerialNo'), args.get('key')) != (a.serial, a.key) or \
            method == 'registEx' and args.get('serialpass') != a.serialpass:
        return -10.0 if method == 'getBalance' else 10  # 客户端注册失败
    if method == 'registEx':
        return 0
    if method == 'getBalance':
        return float(state['balance'])
    numbers = args['mobiles']
    if len(numbers) > 200:
        return 17  # 发送信息失败: 一次至多 200 个号码
    if not all(n[:1] in ('0', '1') for n in numbers):
        return 307  # 目标电话号码不符合规则
    return 0 if args.get('smsContent') and accept('Emay', numbers, args['smsContent']) else 17


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def answer(self, code, body, ctype):
        data = body.encode('utf-8')
        self.send_response(code)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        path = self.path.split('?')[0].lower()
        if path == '/openmas':
            form = dict(urllib.parse.parse_qsl(body.decode('utf-8'), keep_blank_values=True))
            return self.answer(200, str(openmas(form)), 'text/plain; charset=utf-8')
        if path != '/sdk/sdkservice':
            return self.answer(404, 'not found', 'text/plain')
        try:
            call = ET.fromstring(body).find('{%s}Body' % SOAP)[0]
            method = call.tag.split('}')[-1]
            args = {c.tag.split('}')[-1]: c.text or '' for c in call}
            args['mobiles'] = [s.text or '' for m in call if m.tag.endswith('mobiles') for s in m]
            result = emay(method, args)
        except Exception as e:  # a request the service cannot read gets a SOAP fault
            fault = ('<soap:Fault><faultcode>soap:Client</faultcode><faultstring>%s</faultstring>'
                     '</soap:Fault>' % str(e).replace('&', '&amp;').replace('<', '&lt;'))
            return self.answer(500, envelope(fault), 'text/xml; charset=utf-8')
        reply = '<{0}Response xmlns="{1}"><{0}Result>{2}</{0}Result></{0}Response>'.format(method, NS, result)
        self.answer(200, envelope(reply), 'text/xml; charset=utf-8')

    def log_message(self, fmt, *args):
        print('%s %s' % (self.address_string(), fmt % args), flush=True)


def envelope(body):
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>%s'
            '</soap:Body></soap:Envelope>' % (SOAP, body))


server = ThreadingHTTPServer(('127.0.0.1', a.port), Handler)
print('listening on 127.0.0.1:%d' % a.port, flush=True)
server.serve_forever()
