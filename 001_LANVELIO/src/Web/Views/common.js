// Shared by the Files-view pages: the language, the texts, and the bridge messages.
// A message is an object {type, payload} posted with window.chrome.webview.postMessage;
// the plug-in answers in the same shape (TranslationDtos.TranslationBridge).

// CultureHelper.GetCultureCode: any Chinese culture is zh-CN, every other one en-US. The plug-in
// passes it as ?lang=; without it the browser's language (WebView2 follows the user's UI language).
var LANG = /^zh/i.test(new URLSearchParams(location.search).get('lang') || navigator.language || '') ? 'zh-CN' : 'en-US';

var TEXTS = {
  'en-US': {
    title: 'LANVELIO AI PrimeTranslate', desc: "Translate, proofread, check and export the project's files with LANVELIO AI.",
    str_name_translatepage: 'Translate', str_name_proofreadpage: 'Proofread', str_name_qapage: 'QA',
    str_name_bildocpage: 'Bilingual documents', str_name_connectserver: 'Connect to server', str_name_subscribewithkey: 'Subscribe with key',
    files: 'Files', refresh: 'Refresh', noFiles: 'No files.', startTranslation: 'Translate selected files',
    resources: 'Resources', pickGlossary: 'Glossary files...', pickExpert: 'Expert files...', pickFewshot: 'Few-shot example files...',
    pickModification: 'Modification files...', exportTarget: 'Export folder', includeExpert: 'Include expert files', exportResources: 'Export resources',
    startProofreading: 'Proofread selected files', pause: 'Pause', resume: 'Resume', reset: 'Reset', completeProofreading: 'Save revisions to the files',
    revisions: 'Revisions', showRevisions: 'Show revisions', accept: 'Accept', reject: 'Reject', saveEdit: 'Save edit',
    file: 'File', segment: 'Segment', source: 'Source', target: 'Target', revised: 'Revised', markup: 'Changes', status: 'Status',
    startQa: 'Start QA', showQaData: 'Show QA data', tmMatches: 'TM matches', match: 'Match', translation: 'Translation', terms: 'Terms', term: 'Term',
    syncTerms: 'Write changed terms into the files', norms: 'Translation norms', applyNorms: 'Apply norms and settings',
    DateFormatDescription: 'Dates', NumberFormatDescription: 'Numbers', PunctuationRules: 'Punctuation', StyleGuideSummary: 'Style guide',
    OtherRequirements: 'Other requirements', Domains: 'Domains',
    UnTranslated: 'Untranslated', TranslatedUnreviewed: 'Unreviewed', Reviewed: 'Reviewed',
    LayoutMode: 'Layout', SideBySide: 'Side by side', LineByLine: 'Line by line', ParagraphByParagraph: 'Paragraph by paragraph',
    ColorMode: 'Colour', None: 'None', HighlightSource: 'Highlight source', HighlightTarget: 'Highlight target',
    SourcePos: 'Source position', SourceBeforeTarget: 'Source before target', TargetBeforeSource: 'Target before source',
    EnableFastMode: 'Fast mode', generate: 'Generate bilingual documents', result: 'Result',
    serviceUrl: 'Service address', connect: 'Connect', server: 'Server', models: 'Models', aiConfig: 'AI configuration',
    apiKey: 'API key', subscribe: 'Subscribe', showKey: 'Show stored key', done: 'Done.',
    noBridge: 'Not inside the plug-in: the message was not delivered.',
    str_error_selectfiles: 'Please select at least one file.', str_error_invalid_uri: 'The address is not valid.',
    str_warn_connect2srv: 'Could not connect to the server.', str_info_witherror: 'Completed with errors.',
    str_info_translationcomplete: 'Translation completed.', str_info_proofreadcomplete: 'Proofreading completed.',
    str_info_qa_extractterms_completed: 'Term extraction completed.', str_info_bildocs_submitted: 'Bilingual documents submitted.',
    str_info_copyactivated: 'This copy is activated.'
  },
  'zh-CN': {
    title: 'LANVELIO AI PrimeTranslate', desc: '使用 LANVELIO AI 翻译、校对、检查和导出项目文件。',
    str_name_translatepage: '翻译', str_name_proofreadpage: '校对', str_name_qapage: '质量检查',
    str_name_bildocpage: '双语文档', str_name_connectserver: '连接服务器', str_name_subscribewithkey: '使用密钥订阅',
    files: '文件', refresh: '刷新', noFiles: '没有文件。', startTranslation: '翻译所选文件',
    resources: '资源', pickGlossary: '术语表文件...', pickExpert: '专家文件...', pickFewshot: '少样本示例文件...',
    pickModification: '修改示例文件...', exportTarget: '导出文件夹', includeExpert: '包括专家文件', exportResources: '导出资源',
    startProofreading: '校对所选文件', pause: '暂停', resume: '继续', reset: '重置', completeProofreading: '将修订保存到文件',
    revisions: '修订', showRevisions: '显示修订', accept: '接受', reject: '拒绝', saveEdit: '保存修改',
    file: '文件', segment: '句段', source: '原文', target: '译文', revised: '修订后', markup: '修改', status: '状态',
    startQa: '开始质量检查', showQaData: '显示质量检查数据', tmMatches: '翻译记忆匹配', match: '匹配率', translation: '译文', terms: '术语', term: '术语',
    syncTerms: '将修改的术语写入文件', norms: '翻译规范', applyNorms: '应用规范和设置',
    DateFormatDescription: '日期', NumberFormatDescription: '数字', PunctuationRules: '标点', StyleGuideSummary: '风格指南',
    OtherRequirements: '其他要求', Domains: '领域',
    UnTranslated: '未翻译', TranslatedUnreviewed: '未审校', Reviewed: '已审校',
    LayoutMode: '版式', SideBySide: '左右对照', LineByLine: '逐行对照', ParagraphByParagraph: '逐段对照',
    ColorMode: '颜色', None: '无', HighlightSource: '突出原文', HighlightTarget: '突出译文',
    SourcePos: '原文位置', SourceBeforeTarget: '原文在前', TargetBeforeSource: '译文在前',
    EnableFastMode: '快速模式', generate: '生成双语文档', result: '结果',
    serviceUrl: '服务地址', connect: '连接', server: '服务器', models: '模型', aiConfig: 'AI 配置',
    apiKey: 'API 密钥', subscribe: '订阅', showKey: '显示已保存的密钥', done: '完成。',
    noBridge: '不在插件中运行：消息未送达。',
    str_error_selectfiles: '请至少选择一个文件。', str_error_invalid_uri: '地址无效。',
    str_warn_connect2srv: '无法连接到服务器。', str_info_witherror: '完成，但有错误。',
    str_info_translationcomplete: '翻译完成。', str_info_proofreadcomplete: '校对完成。',
    str_info_qa_extractterms_completed: '术语提取完成。', str_info_bildocs_submitted: '双语文档已提交。',
    str_info_copyactivated: '此副本已激活。'
  }
};

var PAGES = [['translate.html', 'str_name_translatepage'], ['proofread.html', 'str_name_proofreadpage'], ['qa.html', 'str_name_qapage'],
  ['bildoc.html', 'str_name_bildocpage'], ['connect.html', 'str_name_connectserver'], ['subscribe.html', 'str_name_subscribewithkey']];
var STATUSES = ['UnTranslated', 'TranslatedUnreviewed', 'Reviewed'];
var handlers = {};
var doneTexts = {};

function t(key) { return TEXTS[LANG][key] || TEXTS['en-US'][key] || key; }

function $(id) { return document.getElementById(id); }

// el('td', {text: 'x'}, [children]): a new element; "text" sets its text, every other key an attribute or property.
function el(tag, props, children) {
  var e = document.createElement(tag);
  for (var k in props || {}) { if (k === 'text') e.textContent = props[k]; else if (k in e) e[k] = props[k]; else e.setAttribute(k, props[k]); }
  (children || []).forEach(function (c) { e.appendChild(c); });
  return e;
}

function post(type, payload) {
  var message = { type: type, payload: payload || {} };
  if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage(message);
  else showStatus(t('noBridge'), true);
  return message;
}

function on(type, handler) { handlers[type] = handler; }

function click(id, handler) { $(id).addEventListener('click', handler); }

function showStatus(text, isError) {
  $('status').textContent = text;
  $('status').className = isError ? 'error' : '';
}

function receive(message) {
  if (typeof message === 'string') message = JSON.parse(message);
  var p = message.payload || {};
  if (message.type === 'progress') {
    if (p.indeterminate) $('progress').removeAttribute('value'); else $('progress').value = p.progress01;
    showStatus(t(p.message));
  } else if (message.type === 'completed') {
    $('progress').value = 1;
    showStatus(t(doneTexts[p.request] || 'done'));
  } else if (message.type === 'error') {
    $('progress').value = 0;
    showStatus(t('str_info_witherror') + ' ' + (p.request || '') + ': ' + p.message, true);
  }
  if (handlers[message.type]) handlers[message.type](p, message);
}

function statusName(value) { return typeof value === 'number' ? STATUSES[value] : value; }

// A <select> of the ItemStatus names, set to the item's status.
function statusSelect(value, onChange) {
  var s = el('select', {}, STATUSES.map(function (n) { return el('option', { value: n, text: t(n) }); }));
  s.value = statusName(value) || STATUSES[0];
  s.addEventListener('change', function () { onChange(s.value); });
  return s;
}

function filePath(f) { return f.FullPath || f.Path; }
function fileName(f) { return f.DisplayName || f.Name || filePath(f); }

// The file list of a page: asks the plug-in for the files (request) and lists its answer (reply) with check boxes.
function fileBox(request, reply) {
  var files = [];
  on(reply, function (p) {
    files = p.files || [];
    $('files').replaceChildren.apply($('files'), files.length ? files.map(function (f, i) {
      return el('label', { title: filePath(f) }, [el('input', { type: 'checkbox', checked: true, 'data-index': i }), document.createTextNode(' ' + fileName(f))]);
    }) : [el('span', { text: t('noFiles') })]);
  });
  click('refresh', function () { post(request); });
  post(request);
  return {
    // The checked files, or none with the "select files" message.
    selected: function () {
      var chosen = files.filter(function (f, i) { return $('files').querySelector('[data-index="' + i + '"]').checked; });
      if (!chosen.length) showStatus(t('str_error_selectfiles'), true);
      return chosen;
    }
  };
}

// TranslationStartPayload, also the start of proofreading: the chosen files as FileDto.
function startPayload(files) {
  return {
    IsSingleFile: files.length === 1,
    Files: files.map(function (f) { return { Path: filePath(f), Name: fileName(f), LastWriteUtc: f.LastWriteUtc, Selected: true }; })
  };
}

document.documentElement.lang = LANG;
document.title = t('title') + ' - ' + t(document.body.getAttribute('data-title'));
document.body.insertBefore(el('nav', {}, [['index.html', 'title']].concat(PAGES).map(function (page) {
  return el('a', { href: page[0] + '?lang=' + LANG, text: t(page[1]) });
})), document.body.firstChild);
document.querySelectorAll('[data-t]').forEach(function (e) { e.textContent = t(e.getAttribute('data-t')); });
document.body.appendChild(el('footer', {}, [el('progress', { id: 'progress', max: 1, value: 0 }), el('div', { id: 'status' })]));
if (window.chrome && window.chrome.webview) window.chrome.webview.addEventListener('message', function (e) { receive(e.data); });
