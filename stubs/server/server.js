// Stand-in for the quiz game's server: users kept in memory behind GET /connection, POST /user and
// POST /login, and rounds over Socket.IO on the same port. Settings (environment): PORT (3000),
// GAME_SECONDS (60) and RANKING_SECONDS (20), the lengths of a round's two phases, and
// FINAL_WAIT_SECONDS (3), how long the ranking phase waits at most for every final score.
'use strict';
const http = require('http');
const { Server } = require('socket.io');

const PORT = Number(process.env.PORT || 3000);
const GAME_SECONDS = Number(process.env.GAME_SECONDS || 60);
const RANKING_SECONDS = Number(process.env.RANKING_SECONDS || 20);
const FINAL_WAIT_SECONDS = Number(process.env.FINAL_WAIT_SECONDS || 3);

const users = new Map(); // by nick
let lastUserId = 0;
let lastGameId = 0;
let round = null;

function send(res, status, body) {
  res.writeHead(status, { 'Content-Type': 'application/json' });
  res.end(JSON.stringify(body));
}

function withoutPassword({ password, ...user }) {
  return user;
}

const server = http.createServer((req, res) => {
  if (req.method === 'GET' && req.url === '/connection') return send(res, 200, { ok: true });
  if (req.method !== 'POST' || !['/user', '/login'].includes(req.url)) return send(res, 404, { error: 'Not found' });
  let body = '';
  req.on('data', (chunk) => (body += chunk));
  req.on('end', () => {
    const form = Object.fromEntries(new URLSearchParams(body));
    const user = users.get(form.nick);
    if (req.url === '/user') {
      if (!form.nick || !form.password || user) return send(res, 409, { error: 'Nick already taken' });
      const created = { _id: String(++lastUserId), nick: form.nick, nickToShow: form.nickToShow || form.nick, maxScore: 0, maxHits: 0, password: form.password };
      users.set(created.nick, created);
      return send(res, 201, { user: withoutPassword(created) });
    }
    if (!user || user.password !== form.password) return send(res, 401, { error: 'Invalid nick or password' });
    send(res, 200, { user: withoutPassword(user) });
  });
});

const io = new Server(server);

// Operands and the tokens a to f, which the client shows as sprites: here a +, b -, c x, d /, e = and f ?.
function makeQuestions(count = 20) {
  return Array.from({ length: count }, () => {
    const x = 1 + Math.floor(Math.random() * 10);
    const y = 1 + Math.floor(Math.random() * 10);
    const [left, token, right, r] = [[x, 'a', y, x + y], [x + y, 'b', y, x], [x, 'c', y, x * y], [x * y, 'd', y, x]][Math.floor(Math.random() * 4)];
    return { o: [left, token, right, 'e', 'f'].join('|'), r };
  });
}

function startGamePhase() {
  Object.assign(round, { gameId: ++lastGameId, status: 'game', left: GAME_SECONDS, questions: makeQuestions(), finalSent: false });
  for (const player of round.players.values()) Object.assign(player, { score: 0, final: null });
}

function standings() {
  return [...round.players].map(([id, player]) => ({ id, ...player })).sort((a, b) => b.score - a.score);
}

function finalRanking() {
  return [...round.players.values()].filter((player) => player.final).map((player) => player.final).sort((a, b) => b.score - a.score);
}

function tick() {
  round.left--;
  if (round.status === 'ranking' && !round.finalSent) {
    const inRound = [...round.players.values()].filter((player) => player.inRound);
    if (inRound.every((player) => player.final) || RANKING_SECONDS - round.left >= FINAL_WAIT_SECONDS) {
      round.finalSent = true;
      io.emit('finalRanking', finalRanking());
    }
  }
  if (round.left > 0) {
    if (round.left % 5 === 0) io.emit('time', round.left);
  } else if (round.status === 'game') {
    Object.assign(round, { status: 'ranking', left: RANKING_SECONDS });
    for (const player of round.players.values()) player.inRound = true;
    io.emit('changeScreen', { screen: 'ranking', time: round.left });
  } else {
    startGamePhase();
    io.emit('changeScreen', { screen: 'game', time: round.left });
    io.emit('questions', { gameId: round.gameId, questions: round.questions });
  }
}

function reply(ack, ...args) {
  if (typeof ack === 'function') ack(...args);
}

io.on('connection', (socket) => {
  if (!round) {
    round = { players: new Map(), timer: setInterval(tick, 1000) };
    startGamePhase();
    console.log(`round started, game ${round.gameId}`);
  }
  socket.emit('gameInfo', { gameId: round.gameId, statusGame: round.status, timeGame: round.left, questions: round.questions });

  socket.on('saveUser', (data, ack) => {
    round.players.set(socket.id, { idMongo: data.idMongo, nick: data.nick, score: 0, final: null, inRound: false });
    reply(ack);
  });

  socket.on('score', (data, ack) => {
    const player = round.players.get(socket.id);
    if (player) player.score = Number(data.score) || 0;
    const list = standings();
    const rank = list.slice(0, 10).map(({ nick, score }) => ({ nick, score }));
    list.forEach((entry, userRank) => io.to(entry.id).emit('rankingGame', { userRank, rank }));
    reply(ack);
  });

  socket.on('finalScore', (data, ack) => {
    const player = round.players.get(socket.id);
    if (player) player.final = { nick: data.nick, fails: data.fails, hits: data.hits, score: data.score };
    reply(ack);
  });

  socket.on('maxScoreAndMaxHits', (data, ack) => {
    const user = [...users.values()].find((candidate) => candidate._id === data.idMongo);
    if (user) Object.assign(user, { maxScore: data.maxScore, maxHits: data.maxHits });
    reply(ack);
  });

  socket.on('getFinalRanking', (data, ack) => reply(ack, null, finalRanking()));

  socket.on('entrarChat', (data, ack) => {
    socket.join(data.sala);
    reply(ack);
  });

  socket.on('disconnect', () => {
    round.players.delete(socket.id);
    if (io.of('/').sockets.size === 0) {
      clearInterval(round.timer);
      console.log(`round stopped, game ${round.gameId}`);
      round = null;
    }
  });
});

server.listen(PORT, () => console.log(`game server stand-in on port ${PORT}`));
