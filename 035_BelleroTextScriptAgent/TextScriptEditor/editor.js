// The text-script editor page, in its plainest working form. The program (Bellero.TextScriptAgent) shows it in a
// WebView2 and exchanges JSON messages with it: { MessageType, Id, Context: { StoreInfo, ScreenId }, Payload }.
// - The program's messages arrive as web messages: the script to show (BlocklyDetails), refreshes, project details,
//   shortcuts, undo/redo, and the requests of the hidden view (Validate, ObjectModified, ReplaceReferenceObject,
//   ConvertTextScriptToBlock...), which the page answers with a SaveData message under the request's id and context.
// - The page's own messages go out as web messages (window.chrome.webview.postMessage): EditorLoaded, SaveData,
//   VariableCreation and the editor's UI state; each carries the context of its script, as the program drops
//   messages of a store that isn't open.
// - The page's requests (Intellisense, ObjectDetails, VariableType, GetLocalizedString, Configurations...) go to the
//   "dotnet" host object, which answers through the callback handed with each request.
// A script is a list of sections; each section holds one text script, and the page checks each section's text
// (brackets, quotes and operators, the limits of the Configurations answer) into its feedback.
(function () {
    'use strict';

    var webview = window.chrome.webview;
    var state = {
        context: null,
        loaded: false,
        sections: [],
        selected: -1,
        config: { ActionPerScreen: 0, OperationPerSection: 0, ValuesPerOperation: 0 },
        autoFormat: true,
        tokens: [],
        nonSupported: [],
        texts: {}
    };
    var saveTimers = {};
    var sectionsElement = document.getElementById('sections');
    var suggestionsElement = document.getElementById('suggestions');
    var statusElement = document.getElementById('status');

    function newId() {
        return crypto.randomUUID();
    }

    function post(messageType, payload, context, id) {
        webview.postMessage(JSON.stringify({
            MessageType: messageType,
            Id: id || newId(),
            Context: context || state.context,
            Payload: payload === undefined ? '' : payload
        }));
    }

    function request(messageType, payload) {
        var message = { MessageType: messageType, Id: newId(), Context: state.context, Payload: payload === undefined ? '' : payload };
        return new Promise(function (resolve) {
            webview.hostObjects.dotnet.BelleroResponseCallback(JSON.stringify(message), function (answer) {
                resolve(JSON.parse(answer).Payload);
            });
        });
    }

    function parseSections(payload) {
        if (!payload) {
            return [];
        }

        return typeof payload === 'string' ? JSON.parse(payload) : payload;
    }

    function textOf(section) {
        return section.TextInfo && section.TextInfo.TextScript ? section.TextInfo.TextScript : '';
    }

    // The checks of one section's text: each finding is a feedback item as the program stores it.
    function check(text) {
        var feedback = [];
        var lines = text.split('\n');
        var open = [];
        var pairs = { ')': '(', ']': '[', '}': '{' };
        var operations = 0;

        function error(key, line, column, length) {
            feedback.push({
                ErrorKey: key, Severity: 3, StartLineNumber: line, EndLineNumber: line,
                StartColumn: column, EndColumn: column + (length || 1), IsDataError: false
            });
        }

        lines.forEach(function (lineText, index) {
            var line = index + 1;
            var code = lineText.replace(/\/\/.*$/, '');
            var quote = null;
            for (var column = 0; column < code.length; column++) {
                var character = code[column];
                if (quote) {
                    quote = character === quote && code[column - 1] !== '\\' ? null : quote;
                } else if (character === '"' || character === '\'') {
                    quote = character;
                } else if ('([{'.indexOf(character) >= 0) {
                    open.push({ character: character, line: line, column: column + 1 });
                } else if (pairs[character]) {
                    if (!open.length || open.pop().character !== pairs[character]) {
                        error('Unexpected token ' + character + ' (' + line + ':' + (column + 1) + ')', line, column + 1);
                    }
                }
            }

            if (quote) {
                error('Unexpected token ' + quote + ' (' + line + ':' + code.length + ')', line, code.indexOf(quote) + 1);
            }

            var trimmed = code.trim();
            if (trimmed) {
                operations++;
                // A line may not end with an operator (other than a comparison, ++ or --) or start with a binary one.
                if (/(=|\+|-|\*|\/|,|&&|\|\||!)$/.test(trimmed) && !/(==|!=|<=|>=|\+\+|--)$/.test(trimmed) || /^(=|\*|\/|,|&&|\|\|)/.test(trimmed)) {
                    error('Unexpected token (' + line + ':' + code.length + ')', line, code.length);
                }

                var call = /\(([^()]*)\)/.exec(trimmed);
                if (call && state.config.ValuesPerOperation > 0 && call[1].split(',').length > state.config.ValuesPerOperation) {
                    error('EDITOR_MAX_VALUES', line, 1, code.length);
                }
            }
        });

        open.forEach(function (bracket) {
            error('Unexpected token ' + bracket.character + ' (' + bracket.line + ':' + bracket.column + ')', bracket.line, bracket.column);
        });

        if (state.config.OperationPerSection > 0 && operations > state.config.OperationPerSection) {
            error('EDITOR_MAX_OPERATION', 1, 1);
        }

        return feedback;
    }

    function sectionData(index, text) {
        return {
            SectionIndex: index,
            TextInfo: { TextScript: text, HasError: false, Bindings: [] },
            BlockInfo: [],
            FeedbackInfo: check(text)
        };
    }

    function allSectionData() {
        return state.sections.map(function (section, index) {
            return sectionData(index, textOf(section));
        });
    }

    function save(type, data, extra) {
        var payload = { Type: type, RefreshEditor: false, Data: data };
        Object.keys(extra || {}).forEach(function (key) {
            payload[key] = extra[key];
        });
        post('SaveData', payload);
    }

    // The feedback of a section, with the error keys in the application's language.
    function showFeedback(index) {
        var list = sectionsElement.children[index].querySelector('ul.feedback');
        list.innerHTML = '';
        (state.sections[index].FeedbackInfo || []).forEach(function (item) {
            var entry = document.createElement('li');
            entry.textContent = item.StartLineNumber + ': ' + item.ErrorKey;
            list.appendChild(entry);
            if (/^[A-Z_]+$/.test(item.ErrorKey)) {
                request('GetLocalizedString', { Key: item.ErrorKey, ExtraInfo: item.ErrorMessageExtraInfo || null }).then(function (text) {
                    if (text && text.Value) {
                        entry.textContent = item.StartLineNumber + ': ' + text.Value;
                    }
                });
            }
        });
    }

    function render() {
        sectionsElement.innerHTML = '';
        state.sections.forEach(function (section, index) {
            var element = document.createElement('div');
            element.className = 'section' + (index === state.selected ? ' selected' : '');
            var textArea = document.createElement('textarea');
            textArea.value = textOf(section);
            textArea.spellcheck = false;
            textArea.style.fontSize = state.fontSize ? state.fontSize + 'px' : '';
            textArea.addEventListener('focus', function () { select(index); });
            textArea.addEventListener('input', function () { edited(index, textArea.value); });
            textArea.addEventListener('keydown', function (event) { keyDown(event, textArea); });
            textArea.addEventListener('dblclick', function () { showObjectDetails(textArea); });
            element.appendChild(textArea);
            var feedback = document.createElement('ul');
            feedback.className = 'feedback';
            element.appendChild(feedback);
            sectionsElement.appendChild(element);
            showFeedback(index);
        });
        post('DisableFindAndReplace', { IsDisable: state.sections.length === 0 });
    }

    function select(index) {
        state.selected = index;
        Array.prototype.forEach.call(sectionsElement.children, function (element, position) {
            element.classList.toggle('selected', position === index);
        });
        post('ActiveEditorStatus', { IsActive: index >= 0 });
        var last = state.sections.length - 1;
        var status = index < 0 || last < 1 ? 'Disable' : index === 0 ? 'EnableMoveDown' : index === last ? 'EnableMoveUp' : 'Enable';
        post('DisableMovement', { Status: status });
    }

    // An edit is saved after a pause, as an Update of its section, and goes on the program's undo stack.
    function edited(index, text) {
        clearTimeout(saveTimers[index]);
        saveTimers[index] = setTimeout(function () {
            var oldText = textOf(state.sections[index]);
            var newText = state.autoFormat ? text.replace(/[ \t]+$/gm, '') : text;
            setText(index, newText);
            post('UpdateUndoRedoStack', {
                MessageType: { Type: 'Edit', Params: [String(index + 1)] },
                SectionIndex: index,
                OldText: oldText,
                NewText: newText
            });
        }, 500);
    }

    function setText(index, text) {
        var data = sectionData(index, text);
        state.sections[index].TextInfo = data.TextInfo;
        state.sections[index].FeedbackInfo = data.FeedbackInfo;
        showFeedback(index);
        save('Update', [data]);
    }

    function addSection() {
        if (state.config.ActionPerScreen > 0 && state.sections.length >= state.config.ActionPerScreen) {
            request('GetLocalizedString', { Key: 'EDITOR_MAX_SECTION' }).then(function (text) {
                statusElement.textContent = text && text.Value ? text.Value : 'EDITOR_MAX_SECTION';
            });
            return;
        }

        var index = state.selected < 0 ? state.sections.length : state.selected + 1;
        state.sections.splice(index, 0, { TextInfo: { TextScript: '' }, FeedbackInfo: [] });
        save('Blank', [sectionData(index, '')]);
        render();
        sectionsElement.children[index].querySelector('textarea').focus();
    }

    function moveSection(offset) {
        var index = state.selected;
        var target = index + offset;
        if (index < 0 || target < 0 || target >= state.sections.length) {
            return;
        }

        var moved = state.sections.splice(index, 1)[0];
        state.sections.splice(target, 0, moved);
        save('Arrange', allSectionData(), { RearrangedIndex: [{ OldIndex: index, NewIndex: target }] });
        render();
        sectionsElement.children[target].querySelector('textarea').focus();
    }

    function deleteSection() {
        var index = state.selected;
        if (index < 0) {
            return;
        }

        state.sections.splice(index, 1);
        state.selected = -1;
        save('Delete', allSectionData(), { DeletedIndex: [index] });
        render();
        select(-1);
    }

    function createVariable() {
        var name = window.prompt('Variable name');
        if (!name) {
            return;
        }

        var isLocal = window.confirm('A local variable of this script?');
        request('PreVariableCreationInfo', { Text: name, IsLocal: isLocal }).then(function (info) {
            if (info.Type !== 'None') {
                statusElement.textContent = name + ': ' + info.Type;
                return null;
            }

            return request('VariableType', { IsLocal: isLocal }).then(function (types) {
                var type = window.prompt('Data type (' + types.VariableTypes.join(', ') + ')', types.VariableTypes[0]);
                if (type) {
                    post('VariableCreation', { VariableName: name, VariableType: type, IsLocal: isLocal });
                }
            });
        });
    }

    function wordAt(textArea) {
        var text = textArea.value;
        var start = textArea.selectionStart;
        var end = start;
        while (start > 0 && /[\w.$]/.test(text[start - 1])) {
            start--;
        }

        while (end < text.length && /[\w.$]/.test(text[end])) {
            end++;
        }

        return { start: start, end: end, word: text.substring(start, end) };
    }

    function showObjectDetails(textArea) {
        var word = wordAt(textArea).word;
        if (!word) {
            return;
        }

        request('ObjectDetails', { Object: word }).then(function (details) {
            statusElement.textContent = (details || []).map(function (detail) {
                var info = detail.ObjectInfo || {};
                return word + ': ' + info.ObjectType + ' ' + info.ObjectFullName +
                    (info.IsUndefined ? ' (undefined)' : '') + (detail.IsInvalid ? ' (invalid)' : '');
            }).join('; ');
        });
    }

    // Ctrl+Space lists the program's suggestions and the supported tokens for the word at the caret.
    function keyDown(event, textArea) {
        if (!suggestionsElement.hidden && (event.key === 'Enter' || event.key === 'Escape' || event.key === 'ArrowDown' || event.key === 'ArrowUp')) {
            event.preventDefault();
            var items = suggestionsElement.children;
            var active = Array.prototype.findIndex.call(items, function (item) { return item.classList.contains('active'); });
            if (event.key === 'Enter' && active >= 0) {
                items[active].click();
            } else if (event.key === 'Escape') {
                suggestionsElement.hidden = true;
            } else if (items.length) {
                var next = (active + (event.key === 'ArrowDown' ? 1 : items.length - 1)) % items.length;
                Array.prototype.forEach.call(items, function (item, position) { item.classList.toggle('active', position === next); });
            }

            return;
        }

        if (event.ctrlKey && event.key === ' ') {
            event.preventDefault();
            var word = wordAt(textArea);
            request('Intellisense', { Text: textArea.value, CaretPosition: textArea.selectionStart }).then(function (items) {
                var labels = (items || []).map(function (item) { return item.InsertText || item.Label; })
                    .concat(state.tokens.filter(function (token) {
                        return state.nonSupported.indexOf(token) < 0 && token.indexOf(word.word) === 0;
                    }));
                showSuggestions(textArea, word, labels);
            });
        }
    }

    function showSuggestions(textArea, word, labels) {
        suggestionsElement.innerHTML = '';
        labels.forEach(function (label, position) {
            var item = document.createElement('li');
            item.textContent = label;
            item.classList.toggle('active', position === 0);
            item.addEventListener('mousedown', function (event) { event.preventDefault(); });
            item.addEventListener('click', function () {
                var start = word.word.lastIndexOf('.') >= 0 ? word.start + word.word.lastIndexOf('.') + 1 : word.start;
                textArea.setRangeText(label, start, word.end, 'end');
                suggestionsElement.hidden = true;
                textArea.focus();
                textArea.dispatchEvent(new Event('input'));
            });
            suggestionsElement.appendChild(item);
        });
        var rectangle = textArea.getBoundingClientRect();
        suggestionsElement.style.left = rectangle.left + 'px';
        suggestionsElement.style.top = rectangle.bottom + 'px';
        suggestionsElement.hidden = labels.length === 0;
    }

    function focusedTextArea() {
        var index = state.selected < 0 ? 0 : state.selected;
        return sectionsElement.children[index] ? sectionsElement.children[index].querySelector('textarea') : null;
    }

    function shortcut(name) {
        var textArea = focusedTextArea();
        if (!textArea) {
            return;
        }

        var text = textArea.value;
        var caret = textArea.selectionDirection === 'backward' ? textArea.selectionStart : textArea.selectionEnd;
        var anchor = textArea.selectionDirection === 'backward' ? textArea.selectionEnd : textArea.selectionStart;
        var lineStart = text.lastIndexOf('\n', caret - 1) + 1;
        var lineEnd = text.indexOf('\n', caret) < 0 ? text.length : text.indexOf('\n', caret);
        var targets = {
            InsertStartOfDocument: 0, InsertEndOfDocument: text.length, InsertStartOfLine: lineStart, InsertEndOfLine: lineEnd
        };
        var base = name.replace('Selection', '');
        if (targets[base] !== undefined) {
            var target = targets[base];
            if (name !== base) {
                textArea.setSelectionRange(Math.min(anchor, target), Math.max(anchor, target), target < anchor ? 'backward' : 'forward');
            } else {
                textArea.setSelectionRange(target, target);
            }
        } else if (name === 'OpenSearchReplace' || name === 'OpenSearchReplaceExtended') {
            var find = window.prompt('Find');
            if (!find) {
                return;
            }

            if (name === 'OpenSearchReplaceExtended') {
                var replacement = window.prompt('Replace with', '');
                if (replacement !== null) {
                    textArea.value = text.split(find).join(replacement);
                    textArea.dispatchEvent(new Event('input'));
                }
            } else {
                var found = text.indexOf(find, textArea.selectionEnd);
                found = found < 0 ? text.indexOf(find) : found;
                if (found >= 0) {
                    textArea.setSelectionRange(found, found + find.length);
                }
            }
        }

        textArea.focus();
    }

    function navigate(payload) {
        var info = typeof payload === 'string' && payload ? JSON.parse(payload) : payload || {};
        var index = info.SectionId !== undefined ? info.SectionId : info.SectionIndex;
        var element = sectionsElement.children[index];
        if (!element) {
            return;
        }

        var textArea = element.querySelector('textarea');
        var lines = textArea.value.split('\n');
        var offset = 0;
        for (var line = 1; line < (info.StartLineNumber || 1) && line <= lines.length; line++) {
            offset += lines[line - 1].length + 1;
        }

        offset += Math.max((info.StartColumn || 1) - 1, 0);
        textArea.focus();
        textArea.setSelectionRange(offset, offset);
    }

    function undoRedo(messageType, payload) {
        var entry = typeof payload === 'string' ? JSON.parse(payload) : payload;
        var index = entry.SectionIndex;
        if (!state.sections[index]) {
            return;
        }

        var text = messageType === 'Undo' ? entry.OldText : entry.NewText;
        setText(index, text);
        sectionsElement.children[index].querySelector('textarea').value = text;
    }

    function applyProject(details) {
        var settings = details && details.ProjectSettings;
        if (!settings) {
            return;
        }

        state.autoFormat = settings.AutoFormat;
        state.fontSize = settings.FontSize;
        document.body.className = String(settings.Theme).toLowerCase() === 'dark' ? 'dark' : 'light';
        Array.prototype.forEach.call(document.querySelectorAll('textarea'), function (textArea) {
            textArea.style.fontSize = settings.FontSize ? settings.FontSize + 'px' : '';
        });
    }

    // After the script arrives: the limits, project details, tokens and target of the editor.
    function initialize() {
        request('Configurations').then(function (config) {
            state.config = config;
            document.documentElement.lang = config.ApplicationLanguage;
        });
        request('ProjectDetails').then(applyProject);
        request('SupportedTokens').then(function (tokens) {
            state.tokens = (tokens || []).map(function (token) { return token.Name; });
        });
        request('TargetDetails').then(function (target) {
            state.nonSupported = target && target.NonSupportedBlocks ? target.NonSupportedBlocks : [];
        });
    }

    // The sections of an Update answer replace the shown ones; an error refresh only replaces their feedback.
    function refresh(payload, withText) {
        parseSections(payload).forEach(function (data) {
            var section = state.sections[data.SectionIndex];
            if (!section) {
                return;
            }

            if (withText && data.TextInfo) {
                section.TextInfo = data.TextInfo;
                sectionsElement.children[data.SectionIndex].querySelector('textarea').value = textOf(section);
            }

            section.FeedbackInfo = data.FeedbackInfo || [];
            showFeedback(data.SectionIndex);
        });
    }

    // Validate: the feedback of the sent sections, answered as a NoSave SaveData under the request's id.
    function answerValidate(message) {
        post('EditorStatus', { IsBusy: true }, message.Context);
        var data = parseSections(message.Payload).map(function (section) {
            return { SectionIndex: section.SectionIndex, FeedbackInfo: check(textOf(section)) };
        });
        post('SaveData', { Type: 'NoSave', RefreshEditor: false, Data: data }, message.Context, message.Id);
        post('EditorStatus', { IsBusy: false }, message.Context);
    }

    // Renamed objects: each section's text takes the new names of its RenameInfo, whole names only.
    function answerRename(message, saveType, refreshEditor) {
        var data = parseSections(message.Payload).map(function (section) {
            var text = textOf(section);
            (section.RenameInfo || []).forEach(function (rename) {
                var oldName = rename.OldName.replace(/[.*+?^${}()|[\]\\]/g, '\\$&');
                text = text.replace(new RegExp('(^|[^\\w])' + oldName + '(?![\\w])', 'g'), function (match, before) {
                    return before + rename.NewName;
                });
            });
            return sectionData(section.SectionIndex, text);
        });
        post('SaveData', { Type: saveType, RefreshEditor: refreshEditor, Data: data }, message.Context, message.Id);
    }

    // Conversion to blocks: the page builds no blocks of its own, so each section goes back as its text.
    function answerConvert(message) {
        var data = parseSections(message.Payload).map(function (section) {
            return sectionData(section.SectionIndex, textOf(section));
        });
        post('SaveData', { Type: 'ConvertToBlock', RefreshEditor: false, Data: data }, message.Context, message.Id);
    }

    function receive(message) {
        switch (message.MessageType) {
            case 'BlocklyDetails':
                state.context = message.Context;
                state.sections = parseSections(message.Payload);
                render();
                initialize();
                break;
            case 'RefreshSections':
                refresh(message.Payload, true);
                break;
            case 'RefreshErrors':
                refresh(message.Payload, false);
                break;
            case 'ProjectDetails':
                applyProject(message.Payload);
                break;
            case 'LanguageChanged':
                document.documentElement.lang = message.Payload.Language;
                state.sections.forEach(function (section, index) { showFeedback(index); });
                break;
            case 'ApplicationGotFocusFromEditor':
                if (document.activeElement) {
                    document.activeElement.blur();
                }
                break;
            case 'Shortcut':
                shortcut(message.Payload.Shortcut);
                break;
            case 'Undo':
            case 'Redo':
                undoRedo(message.MessageType, message.Payload);
                break;
            case 'FeedbackClick':
            case 'NavigateToSearchedItem':
                navigate(message.Payload);
                post('FeedbackClickCompleted', '', message.Context);
                break;
            case 'Validate':
                answerValidate(message);
                break;
            case 'ObjectModified':
                answerRename(message, 'ObjectModified', true);
                break;
            case 'BlockModeObjectModified':
                answerRename(message, 'BlockModeSave', false);
                break;
            case 'ReplaceReferenceObject':
                answerRename(message, 'ReplaceReferenceSave', false);
                break;
            case 'ConvertTextScriptToBlock':
                answerConvert(message);
                break;
        }

        // The first message that names a script tells the program the page is ready for the messages it kept back.
        if (!state.loaded && message.Context) {
            state.loaded = true;
            post('EditorLoaded', '', message.Context);
        }
    }

    webview.addEventListener('message', function (event) {
        receive(typeof event.data === 'string' ? JSON.parse(event.data) : event.data);
    });

    window.addEventListener('focus', function () { if (state.context) { post('IsEditorFocus', { IsFocus: true }); } });
    window.addEventListener('blur', function () { if (state.context) { post('IsEditorFocus', { IsFocus: false }); } });
    document.addEventListener('mousedown', function () { if (state.context) { post('IsMouseDown', ''); } });
    document.getElementById('add').addEventListener('click', addSection);
    document.getElementById('up').addEventListener('click', function () { moveSection(-1); });
    document.getElementById('down').addEventListener('click', function () { moveSection(1); });
    document.getElementById('delete').addEventListener('click', deleteSection);
    document.getElementById('variable').addEventListener('click', createVariable);
}());
